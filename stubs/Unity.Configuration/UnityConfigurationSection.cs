// Stand-in for Unity.Configuration (not served by any registry). Only what the program calls:
// container.LoadConfiguration(), which registers on the served Unity container the type mappings
// and lifetimes of the unnamed container in the "unity" section of the program's configuration:
//
//   <section name="unity" type="Unity.Configuration.UnityConfigurationSection, Unity.Configuration" />
//   <unity>
//     <alias alias="IDataContext" type="eDoctor.Repositories.IDataContext, eDoctor.Repositories" />
//     <namespace name="eDoctor.ViewModel" />
//     <assembly name="eDoctor" />
//     <container>
//       <register type="IDataContext" mapTo="eDoctor.Repositories.EDoctorContext, eDoctor.Repositories">
//         <constructor />
//       </register>
//       <register type="MainViewModel">
//         <lifetime type="singleton" />
//       </register>
//     </container>
//   </unity>
//
// A type is an alias, an assembly-qualified name, or a name found in one of the listed namespaces
// of one of the listed assemblies. A registration is transient unless its lifetime is singleton.
// An empty <constructor /> builds the type with its parameterless constructor instead of its
// longest one. Nothing else of the section is read: any other element is refused.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Xml;
using Unity.Injection;
using Unity.Lifetime;

namespace Unity.Configuration
{
    public static class UnityContainerExtensions
    {
        /// <summary>
        /// Registers on the container what the unnamed container of the "unity" section holds.
        /// </summary>
        public static IUnityContainer LoadConfiguration(this IUnityContainer container)
        {
            if (container == null) throw new ArgumentNullException("container");
            UnityConfigurationSection section = ConfigurationManager.GetSection(UnityConfigurationSection.SectionName) as UnityConfigurationSection;
            if (section == null)
                throw new ConfigurationErrorsException("The configuration has no '" + UnityConfigurationSection.SectionName + "' section.");
            section.Configure(container);
            return container;
        }
    }

    /// <summary>
    /// The "unity" configuration section: type aliases, the namespaces and assemblies that short
    /// type names are looked up in, and the registrations of the unnamed container.
    /// </summary>
    public class UnityConfigurationSection : IConfigurationSectionHandler
    {
        public const string SectionName = "unity";

        private readonly Dictionary<string, string> aliases = new Dictionary<string, string>();
        private readonly List<string> namespaces = new List<string>();
        private readonly List<string> assemblies = new List<string>();
        private List<Registration> registrations;

        private class Registration
        {
            public string Type, MapTo;
            public bool Singleton;
            public bool DefaultConstructor;
        }

        public object Create(object parent, object configContext, XmlNode section)
        {
            foreach (XmlElement element in section.ChildNodes.OfType<XmlElement>())
            {
                switch (element.LocalName)
                {
                    case "alias":
                        aliases[Required(element, "alias")] = Required(element, "type");
                        break;
                    case "namespace":
                        namespaces.Add(Required(element, "name"));
                        break;
                    case "assembly":
                        assemblies.Add(Required(element, "name"));
                        break;
                    case "container":
                        if (element.HasAttribute("name")) throw Unsupported(element);
                        registrations = element.ChildNodes.OfType<XmlElement>().Select(ReadRegistration).ToList();
                        break;
                    default:
                        throw Unsupported(element);
                }
            }
            return this;
        }

        private static Registration ReadRegistration(XmlElement element)
        {
            if (element.LocalName != "register" || element.HasAttribute("name")) throw Unsupported(element);
            Registration registration = new Registration
            {
                Type = Required(element, "type"),
                MapTo = element.GetAttribute("mapTo")
            };
            foreach (XmlElement child in element.ChildNodes.OfType<XmlElement>())
            {
                if (child.LocalName == "lifetime" && child.GetAttribute("type") == "singleton")
                    registration.Singleton = true;
                else if (child.LocalName == "constructor" && !child.ChildNodes.OfType<XmlElement>().Any())
                    registration.DefaultConstructor = true;
                else
                    throw Unsupported(child);
            }
            return registration;
        }

        /// <summary>
        /// Registers on the container each mapping of the unnamed container element, with its lifetime
        /// and, where one is given, its constructor.
        /// </summary>
        public void Configure(IUnityContainer container)
        {
            if (registrations == null)
                throw new ConfigurationErrorsException("The unity section has no container.");
            foreach (Registration registration in registrations)
            {
                Type from = ResolveType(registration.Type);
                Type to = string.IsNullOrEmpty(registration.MapTo) ? from : ResolveType(registration.MapTo);
                InjectionMember[] members = registration.DefaultConstructor ? new InjectionMember[] { new InjectionConstructor() } : new InjectionMember[0];
                ITypeLifetimeManager lifetime = registration.Singleton ? (ITypeLifetimeManager)new ContainerControlledLifetimeManager() : new TransientLifetimeManager();
                container.RegisterType(from, to, null, lifetime, members);
            }
        }

        private Type ResolveType(string typeName)
        {
            string aliased;
            if (aliases.TryGetValue(typeName, out aliased)) typeName = aliased;
            Type type = Type.GetType(typeName, false);
            foreach (string assembly in assemblies)
            {
                foreach (string ns in namespaces)
                {
                    if (type == null) type = Type.GetType(ns + "." + typeName + ", " + assembly, false);
                }
            }
            if (type == null)
                throw new ConfigurationErrorsException("The unity section names the type '" + typeName + "', which could not be found.");
            return type;
        }

        private static string Required(XmlElement element, string attribute)
        {
            string value = element.GetAttribute(attribute);
            if (string.IsNullOrEmpty(value))
                throw new ConfigurationErrorsException("The unity section's element '" + element.LocalName + "' needs the attribute '" + attribute + "'.");
            return value;
        }

        private static Exception Unsupported(XmlElement element)
        {
            return new ConfigurationErrorsException("The unity section's element '" + element.LocalName + "' is not supported here.");
        }
    }
}
