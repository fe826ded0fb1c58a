// Stand-in for the PriraTor host SDK: the settings a connector defines and reads, and the browse event on them.

using System;
using System.Collections.Generic;

namespace PriraTor.Connectors.Sdk.Client
{
    public enum ConnectorEditModes
    {
        Local,
        Input
    }

    public enum ConnectorTextBoxValidations
    {
        None
    }

    public interface ISetting
    {
        string Id { get; }

        string Value { get; set; }

        /// <summary>
        /// True when the value is the setting's checked value.
        /// </summary>
        bool Checked { get; }

        bool Visible { get; set; }
    }

    public interface ISettings
    {
        ISetting this[string id] { get; }

        /// <summary>
        /// Raised by the host when the user browses a setting.
        /// </summary>
        event EventHandler<SettingBrowsingEventArgs> SettingBrowsing;

        void AddTextSetting(string id, string name);

        void AddTextSetting(string id, string name, string description);

        void AddTextSetting(string id, string name, string description, ConnectorTextBoxValidations validation, string default_value);

        void AddPasswordSetting(string id, string name, string description);

        void AddBrowseSetting(string id, string name, string description);

        void AddListSetting(string id, string name, string description, ConnectorEditModes edit_mode, string default_value, IEnumerable<string> items);

        /// <summary>
        /// Adds a check box with the values "true" and "false", unchecked.
        /// </summary>
        void AddCheckBoxSetting(string id, string name, string description);

        void AddCheckBoxSetting(string id, string name, string description, string checked_value, string unchecked_value, bool default_checked);
    }

    public class SettingBrowsingEventArgs : EventArgs
    {
        public SettingBrowsingEventArgs(IContext context, ISettings action_settings, ISetting current_setting)
        {
            Context = context;
            ActionSettings = action_settings;
            CurrentSetting = current_setting;
            NewValue = current_setting.Value;
        }

        public IContext Context { get; }

        public ISettings ActionSettings { get; }

        public ISetting CurrentSetting { get; }

        /// <summary>
        /// The value the setting gets unless the browse is cancelled; starts as the setting's value.
        /// </summary>
        public string NewValue { get; set; }

        public bool Cancel { get; set; }
    }
}
