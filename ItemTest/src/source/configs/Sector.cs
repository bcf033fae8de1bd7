/*
 * Models a sector as an observable list of antenna entries for data binding, where each entry
 * holds an antenna ID and an on/off flag. The constructor fills the list from
 * AntennaUtilities.GetAntennaIdsBySector for the sector's ID and reader model, with every entry
 * off. Callers then switch entries one at a time or through SetAllAntennas, and read
 * EnabledAntennas or DisabledAntennas to get the IDs split by that flag. Clone rebuilds a sector
 * from the same ID and reader model and then copies the entries across by position.
 */
using Impinj.OctaneSdk;

using ItemTest.source.viewmodel;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace ItemTest.source.configs
{
    public class Sector : ViewModel, ICloneable
    {
        private ReaderModel _readerType;

        public Sector(ushort ID, ReaderModel readerType)
        {
            _readerType = readerType;
            _ID = ID;
            _antennas = new ObservableCollection<SectorAntennaEntry>();
            GenerateAntennas();
        }

        /// <summary>
        /// Entries are copied by index, so this relies on this sector's Antennas holding at least
        /// as many entries as the list the new sector regenerates.
        /// </summary>
        public object Clone()
        {
            Sector newClone = new Sector(this._ID, this._readerType);
            for (int i = 0; i < newClone.Antennas.Count; i++)
            {
                newClone.Antennas[i].ID = this.Antennas[i].ID;
                newClone.Antennas[i].Enabled = this.Antennas[i].Enabled;
            }
            return newClone;
        }

        private void GenerateAntennas()
        {
            foreach (ushort antenna in AntennaUtilities.GetAntennaIdsBySector(this.ID, this._readerType))
            {
                Antennas.Add(new SectorAntennaEntry(antenna, false));
            }
            NotifyPropertyChanged("Antennas");
        }

        /// <summary>
        /// Each entry raises its own Enabled change, and then one Antennas notification follows for
        /// the whole list.
        /// </summary>
        public void SetAllAntennas(bool enabled)
        {
            Antennas.ToList().ForEach(antenna => antenna.Enabled = enabled);
            NotifyPropertyChanged("Antennas");
        }

        /// <summary>
        /// Recomputed on every read, in list order, and empty when no antenna is on.
        /// </summary>
        public List<ushort> EnabledAntennas
        {
            get
            {
                return Antennas.Where(antennaEntry => antennaEntry.Enabled)
                .Select(antennaEntry => antennaEntry.ID)
                .ToList();
            }
        }

        public List<ushort> DisabledAntennas
        {
            get
            {
                return Antennas.Where(antennaEntry => !antennaEntry.Enabled)
                .Select(antennaEntry => antennaEntry.ID)
                .ToList();
            }
        }

        private ObservableCollection<SectorAntennaEntry> _antennas;

        public ObservableCollection<SectorAntennaEntry> Antennas
        {
            get
            {
                return _antennas;
            }
            set
            {
                _antennas = value;
                NotifyPropertyChanged("Antennas");
            }
        }

        private ushort _ID;

        /// <summary>
        /// Setting ID does not regenerate the antennas, so they stay the ones generated for the
        /// constructor's ID.
        /// </summary>
        public ushort ID
        {
            get { return _ID; }
            set
            {
                _ID = value;
                NotifyPropertyChanged("ID");
            }
        }
    }

    public class SectorAntennaEntry : ViewModel
    {
        private ushort _ID;

        public ushort ID
        {
            get { return _ID; }
            set
            {
                _ID = value;
                NotifyPropertyChanged("ID");
            }
        }

        private bool _enabled = false;

        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                _enabled = value;
                NotifyPropertyChanged("Enabled");
            }
        }

        public SectorAntennaEntry(ushort antenna, bool enabled)
        {
            this.ID = antenna;
            this.Enabled = enabled;
        }
    }
}
