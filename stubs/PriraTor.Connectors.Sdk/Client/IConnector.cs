// Stand-in for the PriraTor host SDK: the connector plug-in, its action registry and the action descriptor.

using System;

namespace PriraTor.Connectors.Sdk.Client
{
    public interface IConnector
    {
        string Id { get; }

        string DisplayName { get; }

        string Description { get; }

        string DocumentationPath { get; }

        /// <summary>
        /// Defines the connection settings.
        /// </summary>
        bool SettingDefinitions(IContext context, ISettings setting_definitions);

        void RegisterActions(IContext context, IConnectorActions actions);

        ActionResult Load(IContext context);

        ActionResult Heartbeat(IContext context);

        ActionResult Unload(IContext context);
    }

    public interface IConnectorActions
    {
        /// <summary>
        /// Registers an action implementation (the spelling is the host's).
        /// </summary>
        void RegsiterType<TInterface, TImpl>(Func<TImpl> factory) where TImpl : TInterface;
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class ActionDescriptorAttribute : Attribute
    {
        public ActionDescriptorAttribute(string id, string name)
        {
            Id = id;
            Name = name;
        }

        public string Id { get; }

        public string Name { get; }
    }
}
