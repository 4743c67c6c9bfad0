/*
 * Produces a plain-text report of the add-in's state in five bracketed sections (add-in, host,
 * system, accounts, preferences), each a list of "name: value" lines. Every section is written
 * through Section, which runs the section's code and catches its exceptions, so a section that
 * fails ends with an Error line and the sections after it are still written. Each value goes
 * through Line. A null value leaves nothing after the colon, because string interpolation turns
 * null into an empty string. Preferences are read by reflection, and IsSimple and IsSecret choose
 * which of their properties appear.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using galvadex.Client.COMAddin.OL.Implementation.Accounts;
using NLog;

namespace galvadex.Client.COMAddin.OL.Implementation.Utilities
{
    /// <summary>
    /// The add-in's state in plain text, for the start-up log and for support reports.
    /// </summary>
    public static class ToolbarDiagnostics
    {
        /// <summary>
        /// Used only by Section, to log a warning when a section cannot be described.
        /// </summary>
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// One "name: value" line each for the add-in, the host, the machine, every account and
        /// every simple preference. A part that can't be read is written as its error, so the rest
        /// of the text is still produced. Tokens and passwords are never written.
        /// </summary>
        public static string GenerateInitialSettingsText()
        {
            var text = new StringBuilder();

            Section(text, "Add-in", () =>
            {
                var assembly = Assembly.GetExecutingAssembly();
                Line(text, "Version", assembly.GetName().Version);
                // With ?., an assembly that has no file version attribute writes an empty value
                // instead of throwing.
                Line(text, "File version", assembly.GetCustomAttribute<AssemblyFileVersionAttribute>()?.Version);
                Line(text, "Location", assembly.Location);
                Line(text, "Client id", CConfig.cpGUID);
                Line(text, "Profile", CConfig.currentProfileName);
            });

            Section(text, "Host", () =>
            {
                var module = AddinModule.CurrentInstance;
                // A missing module instance writes empty values for both lines instead of failing
                // the section.
                Line(text, "Outlook version", module?.HostVersion);
                Line(text, "Outlook major version", module?.HostMajorVersion);
            });

            Section(text, "System", () =>
            {
                Line(text, "OS", Environment.OSVersion);
                Line(text, "64-bit OS", Environment.Is64BitOperatingSystem);
                Line(text, "64-bit process", Environment.Is64BitProcess);
                Line(text, "CLR", Environment.Version);
                Line(text, "Culture", CultureInfo.CurrentCulture.Name);
                Line(text, "UI culture", CultureInfo.CurrentUICulture.Name);
                Line(text, "Time zone", TimeZoneInfo.Local.Id);
            });

            Section(text, "Accounts", () =>
            {
                // ToList enumerates the bindings once, so the count and the lines that follow come
                // from the same set.
                var bindings = SecureAccountBinding.All.ToList();
                Line(text, "Count", bindings.Count);
                foreach (var b in bindings)
                {
                    // The account's portal user is the line's name. A binding without
                    // ServiceSettings leaves the service name and the product type empty.
                    Line(text, b.PortalUser,
                        $"portal {b.PortalGuid:D}, {b.ServiceSettings?.ServiceName}, {b.BaseUrl}, " +
                        $"registered {b.IsRegistered}, activated {b.IsActivated}, blocked {b.IsBlocked}, default {b.IsDefault}, " +
                        $"product {b.ServiceSettings?.ProductType}");
                }
            });

            Section(text, "Preferences", () =>
            {
                var preferences = AddinModule.Preferences;
                // Without preferences the section holds the single line "Loaded: False", since a
                // bool is formatted as True or False.
                if (preferences == null)
                {
                    Line(text, "Loaded", false);
                    return;
                }
                WriteSimpleProperties(text, preferences, string.Empty);
                if (preferences.RuntimeOps != null)
                {
                    // The prefix keeps these names apart from the top-level ones: a property X of
                    // RuntimeOps is written as "RuntimeOps.X".
                    WriteSimpleProperties(text, preferences.RuntimeOps, "RuntimeOps.");
                }
            });

            return text.ToString();
        }

        private static void Section(StringBuilder text, string title, Action write)
        {
            // The header comes before write runs, so lines written before an exception stay, and
            // the Error line follows them under the same header.
            text.AppendLine($"[{title}]");
            try
            {
                write();
            }
            catch (Exception ex)
            {
                logger.Warn(ex, $"Can't describe {title}.");
                Line(text, "Error", ex.Message);
            }
        }

        private static void Line(StringBuilder text, string name, object value)
        {
            text.AppendLine($"{name}: {value}");
        }

        /// <summary>
        /// Public readable properties of a simple type (text, numbers, flags, enums). Anything
        /// named like a secret is left out.
        /// </summary>
        private static void WriteSimpleProperties(StringBuilder text, object source, string prefix)
        {
            // Indexed properties are left out because GetValue with no index arguments would throw
            // for them. Ordering by name keeps the output the same from run to run.
            var properties = source.GetType()
                .GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0 && IsSimple(p.PropertyType))
                .Where(p => !IsSecret(p.Name))
                .OrderBy(p => p.Name);
            foreach (var property in properties)
            {
                object value;
                try
                {
                    value = property.GetValue(source);
                }
                catch (Exception ex)
                {
                    // A getter that throws writes its exception type in angle brackets, for
                    // example "<NullReferenceException>", and the next properties are still
                    // written.
                    value = $"<{ex.GetType().Name}>";
                }
                Line(text, prefix + property.Name, value);
            }
        }

        private static bool IsSimple(Type type)
        {
            // Nullable types count as their underlying type, so int? or DateTime? pass like int or
            // DateTime.
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(Guid);
        }

        private static bool IsSecret(string name)
        {
            // The match is on any part of the name, in invariant lower case, so names such as
            // AccessToken or ApiKey are left out.
            var lower = name.ToLowerInvariant();
            return lower.Contains("password") || lower.Contains("token") || lower.Contains("secret") || lower.Contains("key");
        }
    }
}
