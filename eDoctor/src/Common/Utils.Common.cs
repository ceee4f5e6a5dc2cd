using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using CommonServiceLocator;
using eDoctor.Model;
using eDoctor.Repositories;

// The tests call the helpers below that touch no WPF type.
[assembly: InternalsVisibleTo("eDoctor.Tests")]

namespace eDoctor.Common
{
    internal static partial class Utils
    {
        /// <summary>
        /// The Greeklish table last read, for the callers that have no context to read it from.
        /// </summary>
        private static List<GreeklishCharacter> greeklishCharacters;

        /// <summary>
        /// Shows the message box on the UI thread, over owner when one is given, and waits for it;
        /// callable from any thread.
        /// </summary>
        public static void ShowMessageBoxFromThread(string text, string caption, MessageBoxButton button, MessageBoxImage image, Window owner)
        {
            Application.Current.Dispatcher.Invoke((Action)delegate
            {
                if (owner != null)
                    MessageBox.Show(owner, text, caption, button, image);
                else
                    MessageBox.Show(text, caption, button, image);
            });
        }

        /// <summary>
        /// The lookup of this type with exactly this title; when there is none it is added, after
        /// the others of its type, and saved at once so that its ID can be used.
        /// </summary>
        public static LookUp GetOrCreateLookup(LookupType type, string title, IDataContext context)
        {
            LookupRepository repository = new LookupRepository(context);
            LookUp lookup = repository.GetLookupByTitle(type, title);
            if (lookup == null)
            {
                lookup = new LookUp
                {
                    TypeId = (int)type,
                    Title = title,
                    Description = title,
                    RowOrder = context.LookUps.Count(l => l.TypeId == (int)type) + 1
                };
                repository.Add(lookup);
                context.Save();
            }
            return lookup;
        }

        /// <summary>
        /// ToGreeklish with the table last read (read through the service locator the first time).
        /// </summary>
        public static string ToGreeklish(string text)
        {
            return ToGreeklish(text, null);
        }

        /// <summary>
        /// The search form of a name: without accents, in capitals, and with each letter of the
        /// GreeklishCharacter table (in RowOrder) replaced by its Latin letters, so that a Greek and
        /// a Latin spelling give the same text. The table is read from context, or, without one,
        /// the table last read is used. Null gives "".
        /// </summary>
        public static string ToGreeklish(string text, IDataContext context)
        {
            if (text == null)
                return "";

            if (context != null || greeklishCharacters == null)
            {
                IDataContext source = context ?? ServiceLocator.Current.GetInstance<IDataContext>();
                greeklishCharacters = source.GreeklishCharacters.OrderBy(g => g.RowOrder).ToList();
            }

            // The final sigma is the same letter as sigma.
            string result = getAccentInsensitive(text).Replace('ς', 'σ').ToUpper(CultureInfo.InvariantCulture);
            foreach (GreeklishCharacter character in greeklishCharacters)
            {
                result = result.Replace(character.FromLetter.ToUpper(CultureInfo.InvariantCulture), character.ToLetter.ToUpper(CultureInfo.InvariantCulture));
            }
            return result;
        }

        /// <summary>
        /// The text without its accents and diaeresis (ά to α, ϊ to ι), case kept.
        /// </summary>
        public static string getAccentInsensitive(string text)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in text.Normalize(NormalizationForm.FormD))
            {
                if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                    sb.Append(c);
            }
            return sb.ToString().Normalize(NormalizationForm.FormC);
        }

        /// <summary>
        /// Whether another process holds the file open, so that it cannot be opened alone; a
        /// missing file is not locked.
        /// </summary>
        public static bool IsFileLocked(string path)
        {
            if (!File.Exists(path))
                return false;
            try
            {
                using (File.Open(path, FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    return false;
                }
            }
            catch (IOException)
            {
                return true;
            }
        }

        /// <summary>
        /// Utilities.Utils.createHash, for the callers in eDoctor.Common, where Utils names this
        /// class.
        /// </summary>
        public static string createHash(string text)
        {
            return Utilities.Utils.createHash(text);
        }

        /// <summary>
        /// Utilities.Utils.CheckForInternetConnection, for the callers in eDoctor.Common.
        /// </summary>
        public static bool CheckForInternetConnection()
        {
            return Utilities.Utils.CheckForInternetConnection();
        }
    }
}
