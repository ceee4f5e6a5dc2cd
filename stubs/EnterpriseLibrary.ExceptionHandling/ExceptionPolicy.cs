// Stand-in for Microsoft Enterprise Library's Exception Handling block (not served by any
// registry). Only what the program calls: ExceptionPolicy.HandleException(exception, policyName),
// with the policies read from the program's configuration file, section "exceptionHandling":
//
//   <section name="exceptionHandling" type="Microsoft.Practices.EnterpriseLibrary.ExceptionHandling.ExceptionHandlingSection, Microsoft.Practices.EnterpriseLibrary.ExceptionHandling" />
//   <exceptionHandling>
//     <policies>
//       <add name="UIPolicy" postHandlingAction="None" logFile="errors.log" showMessage="true" />
//     </policies>
//   </exceptionHandling>
using System;
using System.Configuration;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;

namespace Microsoft.Practices.EnterpriseLibrary.ExceptionHandling
{
    /// <summary>
    /// What the caller is told to do once a policy has handled an exception.
    /// </summary>
    public enum PostHandlingAction
    {
        None,
        NotifyRethrow
    }

    /// <summary>
    /// Handles an exception by the named policy of the configuration: writes it, with its inner
    /// exceptions, to the trace and to the policy's log file, shows its message to the user when
    /// the policy says so, and tells the caller whether to rethrow.
    /// </summary>
    public static class ExceptionPolicy
    {
        /// <returns>true when the caller should rethrow the exception.</returns>
        public static bool HandleException(Exception exceptionToHandle, string policyName)
        {
            if (exceptionToHandle == null) throw new ArgumentNullException("exceptionToHandle");
            ExceptionHandlingSection section = (ExceptionHandlingSection)ConfigurationManager.GetSection("exceptionHandling");
            PolicyElement policy = section == null ? null : section.Policies[policyName];
            if (policy == null)
                throw new ConfigurationErrorsException("The exception policy '" + policyName + "' is not configured.");

            string text = Describe(exceptionToHandle, policyName);
            System.Diagnostics.Trace.WriteLine(text);
            if (!string.IsNullOrEmpty(policy.LogFile))
            {
                string path = Path.IsPathRooted(policy.LogFile) ? policy.LogFile : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, policy.LogFile);
                File.AppendAllText(path, text + Environment.NewLine, Encoding.UTF8);
            }
            if (policy.ShowMessage)
            {
                ShowMessage(exceptionToHandle.Message, policyName);
            }
            return policy.PostHandlingAction == PostHandlingAction.NotifyRethrow;
        }

        // Kept apart so that HandleException itself names no WPF type.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ShowMessage(string message, string title)
        {
            System.Windows.MessageBox.Show(message, title, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
        }

        private static string Describe(Exception ex, string policyName)
        {
            var sb = new StringBuilder();
            sb.Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")).Append(" [").Append(policyName).Append("] ");
            for (Exception e = ex; e != null; e = e.InnerException)
            {
                if (e != ex) sb.Append(" ---> ");
                sb.Append(e.GetType().FullName).Append(": ").Append(e.Message);
            }
            sb.AppendLine().Append(ex.StackTrace);
            return sb.ToString();
        }
    }

    /// <summary>
    /// The "exceptionHandling" configuration section: its list of policies.
    /// </summary>
    public class ExceptionHandlingSection : ConfigurationSection
    {
        [ConfigurationProperty("policies", IsDefaultCollection = false)]
        [ConfigurationCollection(typeof(PolicyCollection))]
        public PolicyCollection Policies
        {
            get { return (PolicyCollection)base["policies"]; }
        }
    }

    public class PolicyCollection : ConfigurationElementCollection
    {
        public new PolicyElement this[string name]
        {
            get { return (PolicyElement)BaseGet(name); }
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new PolicyElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((PolicyElement)element).Name;
        }
    }

    public class PolicyElement : ConfigurationElement
    {
        [ConfigurationProperty("name", IsRequired = true, IsKey = true)]
        public string Name
        {
            get { return (string)base["name"]; }
            set { base["name"] = value; }
        }

        [ConfigurationProperty("postHandlingAction", DefaultValue = PostHandlingAction.None)]
        public PostHandlingAction PostHandlingAction
        {
            get { return (PostHandlingAction)base["postHandlingAction"]; }
            set { base["postHandlingAction"] = value; }
        }

        [ConfigurationProperty("logFile", DefaultValue = "")]
        public string LogFile
        {
            get { return (string)base["logFile"]; }
            set { base["logFile"] = value; }
        }

        [ConfigurationProperty("showMessage", DefaultValue = false)]
        public bool ShowMessage
        {
            get { return (bool)base["showMessage"]; }
            set { base["showMessage"] = value; }
        }
    }
}
