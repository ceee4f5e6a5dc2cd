using System.ComponentModel;
using CommonServiceLocator;
using Unity;
using Unity.Configuration;
using Unity.ServiceLocation;
using Xunit;

namespace eDoctor.Tests
{
    /// <summary>
    /// The path of the program's ViewModelLocator: the container takes its registrations from the
    /// unity section of the configuration, and the service locator resolves from it.
    /// </summary>
    public class UnityConfigurationTests
    {
        [Fact]
        public void LocatorResolvesTheConfiguredMappingWithItsLifetime()
        {
            UnityContainer container = new UnityContainer();
            container.LoadConfiguration();
            ServiceLocator.SetLocatorProvider(() => new UnityServiceLocator(container));

            IContainer first = ServiceLocator.Current.GetInstance<IContainer>();
            Assert.IsType<Container>(first);
            Assert.Same(first, ServiceLocator.Current.GetInstance<IContainer>());
        }
    }
}
