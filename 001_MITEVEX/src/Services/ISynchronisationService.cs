/*
 * Defines synchronization callbacks, a status enum, a flag set of sync steps and the service
 * contract that exposes those callbacks as events. Callers pass a SynchronizationStep combination
 * to Synchronize and can subscribe to progress, step-change, end and error events. Per-area
 * methods cover single areas, and only SynchronizeNotifications among them takes a login.
 */
using System;
using System.Threading.Tasks;
using MITEVEX.Models;

namespace MITEVEX.Services
{
    ////Event handlers
    public delegate void SynchronizationProgressHandler(int current, int total);
    public delegate void SynchronizationEndHandler(SynchronisationStatus endStatus);
    public delegate void SynchronizationChangedStepHandler(SynchronizationStep newStep);
    public delegate void SynchronizationErrorHandler();

    public enum SynchronisationStatus
    {
        Pending,
        Succeed,
        Failed
    }

    ////Steps of the synchro
    [Flags]
    public enum SynchronizationStep : int
    {
        /// <summary>
        /// Each step is a distinct power of two, so steps combine with bitwise OR and are tested
        /// with a mask, for example (config &amp; Step__sync_scans) != 0.
        /// </summary>
        Step__optimize_instruments = 1,
        Step__prepare_download_instruments = 2,
        Step__download_instruments = 4,
        Step__upload_instruments = 8,
        Step__sync_connections = 16,
        Step__sync_scans = 32,
        Step__sync_interventions = 64,
        Step__sync_interventions_requests = 128,
        Step__sync_error_log = 256,
        Step__sync_favorite = 512,
        Step__sync_notification = 1024,

        /// <summary>
        /// Equals 15, covering the four instrument steps 1, 2, 4 and 8.
        /// </summary>
        Step__instruments = Step__optimize_instruments | Step__prepare_download_instruments | Step__download_instruments | Step__upload_instruments,
        /// <summary>
        /// Equals 2047, every bit from 1 through 1024; a new single step must also be added here to
        /// belong to the full set.
        /// </summary>
        Step__all = Step__instruments | Step__sync_connections | Step__sync_scans | Step__sync_interventions | Step__sync_interventions_requests | Step__sync_error_log | Step__sync_favorite | Step__sync_notification
    }

    public interface ISynchronisationService
    {
        event SynchronizationProgressHandler OnSynchronizationProgress;
        event SynchronizationEndHandler OnSynchronizationEnd;
        event SynchronizationChangedStepHandler OnSynchronizationChangedStep;
        event SynchronizationErrorHandler OnSynchonizationError;
        Task Synchronize(string userLogin, SynchronizationStep stepConfiguration, bool force = false);
        Task SynchronizeInstruments();
        Task SynchronizeScans();
        Task SynchronizeInterventions();
        Task SynchronizeInterventionRequests();
        Task SynchronizeConnections();
        Task SynchronizeFavorites();
        Task SynchronizeNotifications(string userLogin);
    }
}
