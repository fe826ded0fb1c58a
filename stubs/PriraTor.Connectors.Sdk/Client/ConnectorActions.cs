// Stand-in for the PriraTor host SDK: the host-side registry that records the actions a connector registers.

using System;
using System.Collections.Generic;

namespace PriraTor.Connectors.Sdk.Client
{
    public class RegisteredAction
    {
        private readonly Func<object> _factory;

        public RegisteredAction(Type interface_type, Type implementation_type, string id, string name, Func<object> factory)
        {
            InterfaceType = interface_type;
            ImplementationType = implementation_type;
            Id = id;
            Name = name;
            _factory = factory;
        }

        public Type InterfaceType { get; }

        public Type ImplementationType { get; }

        /// <summary>
        /// The id of the implementation's ActionDescriptor (null when it has none).
        /// </summary>
        public string Id { get; }

        public string Name { get; }

        /// <summary>
        /// Creates the action through the factory the connector registered.
        /// </summary>
        public object Create()
        {
            return _factory();
        }
    }

    public class ConnectorActions : IConnectorActions
    {
        public List<RegisteredAction> Actions { get; } = new List<RegisteredAction>();

        public void RegsiterType<TInterface, TImpl>(Func<TImpl> factory) where TImpl : TInterface
        {
            var descriptor = (ActionDescriptorAttribute)Attribute.GetCustomAttribute(typeof(TImpl), typeof(ActionDescriptorAttribute));
            Actions.Add(new RegisteredAction(typeof(TInterface), typeof(TImpl), descriptor?.Id, descriptor?.Name, () => factory()));
        }
    }
}
