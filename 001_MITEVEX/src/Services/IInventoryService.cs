/*
 * Declares per-user inventory storage: saving card items, updating or deleting by barcode,
 * clearing validated entries, checking for work in progress, and reading lists and counts. All
 * calls are asynchronous.
 */
using MITEVEX.Models;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace MITEVEX.Services
{
	public interface IInventoryService
	{
		Task SaveInstrumentsInventory(List<CardItem> list, string userLogin);
		Task UpdateInstrumentInventoryStatus(string barcode, string verifiedStatus, string userLogin);
		Task DeleteInventory(string barcode, string userLogin);
		Task ResetDatabase();
		Task DeleteValidated(string userLogin);
		Task<bool> HasInventoryInProgress(string userLogin);
		/// <summary>
		/// offset and limit both default to -1 when omitted.
		/// </summary>
		Task<List<CardItem>> GetAllInventories(string userLogin, int offset = -1, int limit = -1);
		Task<List<CardItem>> GetAllInventoriesExceptUnexpectedOnes(string userLogin, int offset = -1, int limit = -1);
		Task<int> GetCountInventoryExceptUnexpectedOnes(string userLogin);
	}
}
