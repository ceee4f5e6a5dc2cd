// Stand-in for Unity.ServiceLocation (not served by any registry). Only what the program calls:
// new UnityServiceLocator(container), handed to ServiceLocator.SetLocatorProvider, so that
// ServiceLocator.Current.GetInstance<T>() resolves from the served Unity container.
using System;
using System.Collections.Generic;
using CommonServiceLocator;

namespace Unity.ServiceLocation
{
    /// <summary>
    /// Adapts a Unity container to CommonServiceLocator's IServiceLocator: an instance is the
    /// container's resolution of the type (and name, when a key is given).
    /// </summary>
    public class UnityServiceLocator : ServiceLocatorImplBase
    {
        private readonly IUnityContainer container;

        public UnityServiceLocator(IUnityContainer container)
        {
            if (container == null) throw new ArgumentNullException("container");
            this.container = container;
        }

        protected override object DoGetInstance(Type serviceType, string key)
        {
            return container.Resolve(serviceType, key);
        }

        protected override IEnumerable<object> DoGetAllInstances(Type serviceType)
        {
            return container.ResolveAll(serviceType);
        }
    }
}
