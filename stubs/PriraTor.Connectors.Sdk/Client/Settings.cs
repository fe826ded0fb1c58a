// Stand-in for the PriraTor host SDK: the host-side settings collection that a connector's SettingDefinitions fills.

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace PriraTor.Connectors.Sdk.Client
{
    /// <summary>
    /// Keeps a connector's settings in a list, in the order they were added, and each value starts
    /// at its default. Nothing is checked, so a duplicate id is stored again and the indexer finds
    /// only the first, while an unknown id throws KeyNotFoundException. The text validation and the
    /// list edit mode are accepted but ignored. SettingBrowsing is raised only when a caller
    /// invokes RaiseSettingBrowsing, which writes NewValue back unless a handler set Cancel.
    /// </summary>
    public enum SettingKinds
    {
        Text,
        Password,
        Browse,
        List,
        CheckBox
    }

    public class Setting : ISetting
    {
        public Setting(string id, string name, string description, SettingKinds kind, string default_value,
            IEnumerable<string> items = null, string checked_value = null, string unchecked_value = null)
        {
            Id = id;
            Name = name;
            Description = description;
            Kind = kind;
            DefaultValue = default_value;
            Items = (items ?? Enumerable.Empty<string>()).ToList();
            CheckedValue = checked_value;
            UncheckedValue = unchecked_value;
            Value = default_value;
            Visible = true;
        }

        public string Id { get; }

        public string Name { get; }

        public string Description { get; }

        public SettingKinds Kind { get; }

        public string DefaultValue { get; }

        /// <summary>
        /// The choices of a list setting.
        /// </summary>
        public List<string> Items { get; }

        /// <summary>
        /// The values of a check box setting.
        /// </summary>
        public string CheckedValue { get; }

        public string UncheckedValue { get; }

        public string Value { get; set; }

        public bool Checked
        {
            get
            {
                return CheckedValue != null && string.Equals(Value, CheckedValue, StringComparison.OrdinalIgnoreCase);
            }
        }

        public bool Visible { get; set; }
    }

    public class Settings : ISettings, IEnumerable<Setting>
    {
        private readonly List<Setting> _settings = new List<Setting>();

        public event EventHandler<SettingBrowsingEventArgs> SettingBrowsing;

        public Setting this[string id]
        {
            get
            {
                var setting = _settings.FirstOrDefault(i => i.Id == id);
                if (setting == null)
                {
                    throw new KeyNotFoundException("Setting '" + id + "' is not defined");
                }

                return setting;
            }
        }

        ISetting ISettings.this[string id]
        {
            get
            {
                return this[id];
            }
        }

        public void AddTextSetting(string id, string name)
        {
            Add(new Setting(id, name, "", SettingKinds.Text, ""));
        }

        public void AddTextSetting(string id, string name, string description)
        {
            Add(new Setting(id, name, description, SettingKinds.Text, ""));
        }

        public void AddTextSetting(string id, string name, string description, ConnectorTextBoxValidations validation, string default_value)
        {
            Add(new Setting(id, name, description, SettingKinds.Text, default_value));
        }

        public void AddPasswordSetting(string id, string name, string description)
        {
            Add(new Setting(id, name, description, SettingKinds.Password, ""));
        }

        public void AddBrowseSetting(string id, string name, string description)
        {
            Add(new Setting(id, name, description, SettingKinds.Browse, ""));
        }

        public void AddListSetting(string id, string name, string description, ConnectorEditModes edit_mode, string default_value, IEnumerable<string> items)
        {
            Add(new Setting(id, name, description, SettingKinds.List, default_value, items));
        }

        public void AddCheckBoxSetting(string id, string name, string description)
        {
            AddCheckBoxSetting(id, name, description, "true", "false", false);
        }

        public void AddCheckBoxSetting(string id, string name, string description, string checked_value, string unchecked_value, bool default_checked)
        {
            var default_value = default_checked ? checked_value : unchecked_value;
            Add(new Setting(id, name, description, SettingKinds.CheckBox, default_value, null, checked_value, unchecked_value));
        }

        /// <summary>
        /// Raises SettingBrowsing for the setting as the host does when the user browses it; stores the new value
        /// and returns true unless a handler cancelled.
        /// </summary>
        public bool RaiseSettingBrowsing(IContext context, string setting_id)
        {
            var setting = this[setting_id];
            var args = new SettingBrowsingEventArgs(context, this, setting);
            SettingBrowsing?.Invoke(this, args);
            if (args.Cancel)
            {
                return false;
            }

            setting.Value = args.NewValue;
            return true;
        }

        public IEnumerator<Setting> GetEnumerator()
        {
            return _settings.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private void Add(Setting setting)
        {
            _settings.Add(setting);
        }
    }
}
