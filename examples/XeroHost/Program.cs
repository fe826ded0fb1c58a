/*
 * Runs one connector command named on the command line against a job file of named sections. Main
 * reads the job file and copies its Placeholders section into the host context. It then loads the
 * connector, defines connection settings and fills them from the Connection section, registers the
 * actions and hands the command to Run. Run builds each action's settings fresh from the Action
 * section. For the upload commands it also builds a field set from the Fields section, with
 * placeholders replaced. The exit code is 0 for Success, 1 for any other action result and 2 when
 * fewer than two arguments are given.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Client.Actions;
using PriraTor.Connectors.Sdk.Client.Actions.Upload;
using PriraTor.Connectors.Xero.Client;

namespace XeroHost
{
    /// <summary>
    /// Does the PriraTor host's part for the Xero connector: loads it, defines its settings, registers its actions and runs one of them.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Written to standard error both for too few arguments and for a command that Run does not
        /// recognise.
        /// </summary>
        const string USAGE = "usage: XeroHost.exe JOB settings | lookup [VALUE] | browse [VALUE] | browse-setting SETTING_ID | validate VALUE... | fields ACTION_ID | browse-field ACTION_ID FIELD [FIELD_SET_PATH] | upload ACTION_ID DOCUMENT";

        [STAThread]
        static int Main(string[] args)
        {
            // args[0] is the job file and args[1] the command, so a short call exits with 2 before
            // anything is read or loaded.
            if (args.Length < 2)
            {
                Console.Error.WriteLine(USAGE);
                return 2;
            }

            var job = ReadJob(args[0]);
            var context = new HostContext(Console.In, Console.Out);
            // The placeholders are copied into the context before Load, so the connector can use
            // them from its first call.
            foreach (var placeholder in Section(job, "Placeholders"))
                context.Placeholders[placeholder.Key] = placeholder.Value;

            var connector = new Connector();
            var connection_settings = new Settings();
            var actions = new ConnectorActions();
            // The order matters: the definitions must exist before Apply, because Apply only sets
            // ids that are already defined.
            connector.Load(context);
            connector.SettingDefinitions(context, connection_settings);
            Apply(connection_settings, Section(job, "Connection"));
            connector.RegisterActions(context, actions);

            // Even if Run throws, the finally block still prints user error messages and unloads
            // the connector. Failures in ReadJob or Load happen before the try, so they skip
            // Unload.
            try
            {
                var result = Run(context, connector, connection_settings, actions, job, args[1], args.Skip(2).ToArray());
                Console.WriteLine("Result: " + result);
                return result == ActionResult.Success ? 0 : 1;
            }
            finally
            {
                foreach (var message in context.UserErrorMessages)
                    Console.WriteLine("User error: " + message);
                connector.Unload(context);
            }
        }

        static ActionResult Run(HostContext context, Connector connector, Settings connection_settings, ConnectorActions actions, Dictionary<string, List<KeyValuePair<string, string>>> job, string command, string[] args)
        {
            // This holds at most the first extra argument: "lookup ACME" starts with ["ACME"], and
            // "lookup" alone starts empty. Both lists are handed to the KFI calls and printed
            // afterwards.
            var display_values = args.Take(1).ToList();
            var hidden_values = new List<string>();
            switch (command)
            {
                case "settings":
                    Console.WriteLine($"Connector: {connector.Id} - {connector.DisplayName}: {connector.Description}");
                    PrintSettings(connection_settings);
                    foreach (var action in actions.Actions)
                    {
                        Console.WriteLine($"Action: {action.InterfaceType.Name} '{action.Id}' '{action.Name}'");
                        // Each action is created only so its setting definitions can be read. All
                        // actions are filled from the same Action section.
                        PrintSettings(ActionSettings(context, (IConnectorAction)action.Create(), job));
                    }
                    return ActionResult.Success;

                case "lookup":
                case "browse":
                {
                    // A null id selects the first registered IKfiBrowse action.
                    var kfi = Create<IKfiBrowse>(actions, null);
                    var kfi_settings = ActionSettings(context, kfi, job);
                    var result = command == "lookup"
                        ? kfi.GetFieldValues(context, connection_settings, kfi_settings, display_values, hidden_values)
                        : kfi.ShowBrowseDialog(context, connection_settings, kfi_settings, display_values, hidden_values);
                    // The field type and the hidden-data flag are queried after the lookup or
                    // browse call, using the same settings.
                    kfi.GetKfiFieldType(context, connection_settings, kfi_settings, out var field_type);
                    kfi.FieldReturnsHiddenData(context, connection_settings, kfi_settings, out var returns_hidden_data);
                    Console.WriteLine($"Field type: {field_type}; returns hidden data: {returns_hidden_data}");
                    Console.WriteLine("Display values: " + string.Join(" | ", display_values));
                    Console.WriteLine("Hidden values: " + string.Join(" | ", hidden_values));
                    return result;
                }

                case "browse-setting":
                {
                    var kfi_settings = ActionSettings(context, Create<IKfiBrowse>(actions, null), job);
                    // If the browse is not confirmed, the result is Cancel and no value is
                    // printed.
                    if (!kfi_settings.RaiseSettingBrowsing(context, args[0]))
                        return ActionResult.Cancel;

                    Console.WriteLine($"{args[0]} = {kfi_settings[args[0]].Value}");
                    return ActionResult.Success;
                }

                case "validate":
                {
                    var validation = Create<IValidation>(actions, null);
                    var errors = new List<string>();
                    // Every extra argument is passed as a value to validate, not just the first.
                    var result = validation.ValidateValues(context, connection_settings, ActionSettings(context, validation, job), args, errors, out var is_valid);
                    Console.WriteLine("Valid: " + is_valid);
                    errors.ForEach(i => Console.WriteLine("Validation error: " + i));
                    return result;
                }

                case "fields":
                case "browse-field":
                case "upload":
                {
                    // Unlike lookup and validate, the upload commands choose their action by the
                    // id in args[0].
                    var upload = Create<IUploadDocument>(actions, args[0]);
                    var upload_settings = ActionSettings(context, upload, job);
                    var definition = new FieldSetDefinition();
                    upload.GetBuiltinUploadFields(context, connection_settings, upload_settings, definition);
                    // Only the values of the Fields section go through ReplacePlaceholders; the
                    // keys are used as written.
                    var field_set = FieldSet.Create(definition, Section(job, "Fields").Select(i => new KeyValuePair<string, string>(i.Key, context.ReplacePlaceholders(i.Value))));
                    if (command == "fields")
                    {
                        PrintFieldSet(field_set, "");
                        return ActionResult.Success;
                    }

                    if (command == "upload")
                        return upload.UploadDocument(context, connection_settings, upload_settings, field_set, Path.GetFullPath(args[1]), null, null, null);

                    // The optional path walks nested sets from the root; for example,
                    // "Lines/Tracking" gives field_set["Lines"]["Tracking"]. Without a path, the
                    // root set is used.
                    var current_set = args.Length > 2 ? args[2].Split('/').Aggregate((IFieldSet)field_set, (set, name) => set[name]) : field_set;
                    // A null field gives an empty starting value rather than a null reference.
                    var field_value = current_set.Fields[args[1]]?.Value ?? "";
                    // The browse may replace field_value through ref, and the value printed next
                    // is the one it leaves.
                    var browse_result = upload.BrowseStaticFieldValue(context, connection_settings, upload_settings, current_set, args[1], ref field_value);
                    Console.WriteLine($"{args[1]} = {field_value}");
                    return browse_result;
                }
            }

            // Reached only by a command that matches no case in the switch.
            Console.Error.WriteLine(USAGE);
            return ActionResult.NotSupported;
        }

        static T Create<T>(ConnectorActions actions, string id)
        {
            // The interface type must match exactly. When an id is given it must also match, so a
            // null id takes the first action of that type.
            var action = actions.Actions.FirstOrDefault(i => i.InterfaceType == typeof(T) && (id == null || i.Id == id));
            if (action == null)
                throw new ArgumentException($"No {typeof(T).Name} action '{id}'");

            // Each call creates a new instance, so separate commands never share action state.
            return (T)action.Create();
        }

        static Settings ActionSettings(HostContext context, IConnectorAction action, Dictionary<string, List<KeyValuePair<string, string>>> job)
        {
            // A new Settings object per action keeps one action's definitions out of another's.
            // The Action section is applied to each.
            var settings = new Settings();
            action.SettingDefinitions(context, settings);
            Apply(settings, Section(job, "Action"));
            return settings;
        }

        static void Apply(Settings settings, IEnumerable<KeyValuePair<string, string>> values)
        {
            // Keys that name no defined setting are skipped silently. If a key repeats, the later
            // line wins.
            foreach (var value in values.Where(i => settings.Any(s => s.Id == i.Key)))
                settings[value.Key].Value = value.Value;
        }

        static void PrintSettings(Settings settings)
        {
            // Hidden settings are left out, and password values are printed as **** instead of
            // their text.
            foreach (var setting in settings.Where(i => i.Visible))
                Console.WriteLine($"  {setting.Id} ({setting.Kind}) '{setting.Name}' = '{(setting.Kind == SettingKinds.Password ? "****" : setting.Value)}'");
        }

        /// <summary>
        /// Each set prints its fields first and then recurses into its built-in sets, adding two
        /// spaces of indent per level.
        /// </summary>
        static void PrintFieldSet(IFieldSet field_set, string indent)
        {
            foreach (var field in field_set.Fields)
                Console.WriteLine($"{indent}{field.Name} = '{field.Value}'");
            foreach (var set in field_set.BuiltinFieldSets)
            {
                Console.WriteLine($"{indent}[{set.Name}]" + (set.Definition.TemplateName == null ? "" : $" from template '{set.Definition.TemplateName}'"));
                PrintFieldSet(set, indent + "  ");
            }
        }

        static IEnumerable<KeyValuePair<string, string>> Section(Dictionary<string, List<KeyValuePair<string, string>>> job, string name)
        {
            // A missing section gives an empty list, so callers can enumerate without a check.
            return job.TryGetValue(name, out var values) ? values : new List<KeyValuePair<string, string>>();
        }

        /// <summary>
        /// Reads [Section] lines and Name=Value lines; lines starting with # are comments
        /// </summary>
        static Dictionary<string, List<KeyValuePair<string, string>>> ReadJob(string path)
        {
            // Section names are matched case-insensitively, so [connection] and [Connection] are
            // the same section.
            var job = new Dictionary<string, List<KeyValuePair<string, string>>>(StringComparer.OrdinalIgnoreCase);
            // Name=Value lines that come before the first header go into this list, which is never
            // stored, so they are dropped.
            var section = new List<KeyValuePair<string, string>>();
            foreach (var line in File.ReadAllLines(path).Select(i => i.Trim()).Where(i => i.Length > 0 && !i.StartsWith("#")))
            {
                // A repeated header replaces the earlier section's list. A line is split at its
                // first '=', so "Memo = a=b" gives key "Memo" and value "a=b". Lines that are
                // neither a header nor contain '=' are ignored.
                if (line.StartsWith("[") && line.EndsWith("]"))
                    job[line.Substring(1, line.Length - 2)] = section = new List<KeyValuePair<string, string>>();
                else if (line.Contains("="))
                    section.Add(new KeyValuePair<string, string>(line.Substring(0, line.IndexOf('=')).Trim(), line.Substring(line.IndexOf('=') + 1).Trim()));
            }

            return job;
        }
    }
}
