/*
 * Holds instruments in an observable collection for binding, filled from a plain list by
 * SetWithList.
 */
using MITEVEX.Models;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace MITEVEX.ViewModels.Popups
{
    public class SimpleInstrumentViewModel
    {
        private ObservableCollection<Instrument> _instruments;

        public ObservableCollection<Instrument> Instruments
        {
            get => _instruments;
            set => _instruments = value;
        }

        /// <summary>
        /// Writes a new collection to the field directly, so no change notification is raised. A
        /// null list throws in the foreach.
        /// </summary>
        public void SetWithList(List<Instrument> instrumentList)
        {
            _instruments = new ObservableCollection<Instrument>();
            foreach (Instrument i in instrumentList)
            {
                _instruments.Add(i);
            }
        }
    }
}
