/*
 * Holds the equalizer state of one endpoint and keeps it in step with the XearSDK properties. A
 * write through IsEnabled or the band indexer sets the endpoint property at once and raises
 * PropertyChanged. RefreshAllControls reads the endpoint into the fields without writing back,
 * then notifies. Presets and custom EQs from the config manager both reach the endpoint through
 * SetBands, which goes through the indexer, so every band it sets is also sent. SaveCustom stores
 * the current bands and keeps CustomNames in step with the stored names.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using ElmeZa.UI.Driver;
using ElmeZa.UI.Driver.Settings;
using Zalrerel;

namespace ElmeZa.UI.EffectControls
{
    /// <summary>
    /// The state EQControl binds to: the enable switch and the ten band levels of the endpoint,
    /// the shipped presets of EQPreset.json and the user's custom EQs of EQCustom.json.
    /// </summary>
    public class EQViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public List<string> propertyNames { get; set; } = new List<string>();

        public const int BandCount = 10;

        private const string propertyName_EQ_Enable = "Enable_EQ_LFX";
        private const string propertyName_EQ_Band = "EQ_BAND";

        private Guid _audEndptUID;
        private bool _isEnabled;
        private readonly int[] _bands = new int[BandCount];

        public EQViewModel(Guid audEndptUID)
        {
            _audEndptUID = audEndptUID;
            InitPropertyNames();
            CustomNames = new ObservableCollection<string>(DriverInstance.getInstance().configManager.LoadEQCustom().Select(x => x.name));
        }

        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                _isEnabled = value;
                // The field and the notification change whatever the SDK write returns.
                XearSDK.SetProperty(_audEndptUID, propertyName_EQ_Enable, value ? 1 : 0, out XearSDK.CmErr err);
                OnPropertyChanged(nameof(IsEnabled));
            }
        }

        /// <summary>
        /// Band level by band index 0 to 9; a binding's path is [0] to [9].
        /// </summary>
        public int this[int band]
        {
            get => _bands[band];
            set
            {
                _bands[band] = value;
                // Endpoint bands are numbered from 1: index 0 writes EQ_BAND1 and index 9 writes
                // EQ_BAND10. An index outside 0 to 9 throws from the array before any write.
                XearSDK.SetProperty(_audEndptUID, propertyName_EQ_Band + (band + 1), value, out XearSDK.CmErr err);
                // "Item[]" is the name WPF uses for indexer bindings, so all ten [n] bindings
                // re-read.
                OnPropertyChanged("Item[]");
            }
        }

        public ObservableCollection<string> CustomNames { get; }

        /// <summary>
        /// Choosing a custom EQ applies its bands.
        /// </summary>
        public string SelectedCustom
        {
            // Always reads null. The setter reloads the custom list and applies the first entry
            // with that name; an unknown name changes nothing.
            get => null;
            set
            {
                JsonEQCustom custom = DriverInstance.getInstance().configManager.LoadEQCustom().Find(x => x.name == value);
                if (custom != null)
                {
                    SetBands(custom.eqValues);
                }
            }
        }

        public void ApplyPreset(int index)
        {
            // The first preset with a matching index is used; with no match the bands stay as they
            // are.
            JsonEQPreset preset = DriverInstance.getInstance().configManager.LoadEQPreset().Find(x => x.index == index);
            if (preset != null)
            {
                SetBands(preset.eqValues);
            }
        }

        /// <summary>
        /// Keeps the current bands under the name, replacing a custom EQ of the same name; an
        /// empty name is not kept.
        /// </summary>
        public bool SaveCustom(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return false;
            }
            ConfigManager configManager = DriverInstance.getInstance().configManager;
            List<JsonEQCustom> customs = configManager.LoadEQCustom();
            // Removing every entry of that name before the add leaves one entry per name, and it
            // is stored last.
            customs.RemoveAll(x => x.name == name);
            // ToList copies the band values, so later band changes do not alter the saved entry.
            customs.Add(new JsonEQCustom() { name = name, eqValues = _bands.ToList() });
            configManager.SaveEQCustom(customs);
            if (!CustomNames.Contains(name))
            {
                CustomNames.Add(name);
            }
            return true;
        }

        public void RefreshAllControls()
        {
            XearSDK.CmErr err;
            // A failed read keeps the field's previous value. The fields are set directly, not
            // through the setters, so nothing is written back to the endpoint.
            if (XearSDK.GetProperty(_audEndptUID, propertyName_EQ_Enable, out int enable, out err))
            {
                _isEnabled = enable == 1;
            }
            for (int i = 0; i < BandCount; i++)
            {
                if (XearSDK.GetProperty(_audEndptUID, propertyName_EQ_Band + (i + 1), out int level, out err))
                {
                    _bands[i] = level;
                }
            }
            OnPropertyChanged(nameof(IsEnabled));
            OnPropertyChanged("Item[]");
        }

        public void InitPropertyNames()
        {
            propertyNames.Add(propertyName_EQ_Enable);
            // Names run from EQ_BAND1 to EQ_BAND10, matching the indexer's band + 1. Each call
            // appends again, so a second call lists every name twice.
            for (int i = 1; i <= BandCount; i++)
            {
                propertyNames.Add(propertyName_EQ_Band + i);
            }
        }

        private void SetBands(List<int> levels)
        {
            // Stops at the shorter of ten and the list length. With 6 levels, bands 0 to 5 are set
            // and 6 to 9 stay as they were; values past ten are skipped.
            for (int i = 0; i < BandCount && i < levels.Count; i++)
            {
                this[i] = levels[i];
            }
        }

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
