/*
 * Plays the host's part for the tests. Each Host copies demo-organisation.json and demo.pfx into a
 * new temp folder, points XERO_ORGANISATION_FILE at that copy, defines and fills the connection
 * settings, and registers the connector's actions. Tests create actions with Create, fill settings
 * from "Id=Value" strings, run lookups and uploads, and read stored records back from the file.
 * Dispose unloads the connector and deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Client.Actions;
using PriraTor.Connectors.Sdk.Client.Actions.Upload;
using PriraTor.Connectors.Xero.Client;
using Xunit;

// XERO_ORGANISATION_FILE is process-wide
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PriraTor.Connectors.Xero.Tests
{
    /// <summary>
    /// Does the host's part, as examples/XeroHost does, on a fresh copy of the demo organisation and certificate
    /// </summary>
    internal sealed class Host : IDisposable
    {
        public const string SUPPLIER_ID = "283eef47-c8f1-41c7-a49e-c01de04d6ce9";
        /// <summary>
        /// Upload writes these bytes as scan.pdf; the upload tests compare them with the stored
        /// attachment's content.
        /// </summary>
        public static readonly byte[] DOCUMENT = Encoding.ASCII.GetBytes("%PDF-1.4 scanned bill");

        /// <summary>
        /// input feeds the context's reader, one line per console prompt. change_organisation edits
        /// the parsed demo organisation before it is written, for example to swap in 150 contacts.
        /// </summary>
        public Host(string input = "", Action<JObject> change_organisation = null)
        {
            Folder = Path.Combine(Path.GetTempPath(), "xero-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            var organisation = JObject.Parse(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "demo-organisation.json")));
            change_organisation?.Invoke(organisation);
            OrganisationFile = Path.Combine(Folder, "organisation.json");
            File.WriteAllText(OrganisationFile, organisation.ToString());
            // This is set before any action runs, so the connector reads this Host's copy. A later
            // Host overwrites the variable.
            Environment.SetEnvironmentVariable("XERO_ORGANISATION_FILE", OrganisationFile);
            CertificateFile = Path.Combine(Folder, "demo.pfx");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "demo.pfx"), CertificateFile);

            Context = new HostContext(new StringReader(input), TextWriter.Null) { Log = TextWriter.Null };
            // Settings must be defined before Apply, because Apply looks them up by id.
            Connector.SettingDefinitions(Context, Connection);
            Apply(Connection, "ApplicationName=PriraTor Xero tests", "ConsumerKey=DEMOCONSUMERKEY0000000000000000000000",
                "ConsumerSecret=DEMOSECRET", "CertificateFile=" + CertificateFile, "Passphrase=demo");
            Connector.RegisterActions(Context, Actions);
        }

        public string Folder { get; }

        public string OrganisationFile { get; }

        public string CertificateFile { get; }

        public HostContext Context { get; }

        public Connector Connector { get; } = new Connector();

        public Settings Connection { get; } = new Settings();

        public ConnectorActions Actions { get; } = new ConnectorActions();

        /// <summary>
        /// Parsed from the file on every get, so it shows what uploads have written since. Changes
        /// to the returned object are not saved.
        /// </summary>
        public JObject Organisation
        {
            get { return JObject.Parse(File.ReadAllText(OrganisationFile)); }
        }

        /// <summary>
        /// Creates the registered action and its settings; values are "SettingId=Value"
        /// </summary>
        public T Create<T>(string id, out Settings settings, params string[] values)
        {
            // Single throws when no registered action matches, or when more than one does. A null
            // id takes the only action of the interface, as for IKfiBrowse.
            var action = (T)Actions.Actions.Single(i => i.InterfaceType == typeof(T) && (id == null || i.Id == id)).Create();
            settings = new Settings();
            ((IConnectorAction)action).SettingDefinitions(Context, settings);
            Apply(settings, values);
            return action;
        }

        public ActionResult Lookup(List<string> display_values, List<string> hidden_values, params string[] kfi_settings)
        {
            var kfi = Create<IKfiBrowse>(null, out var settings, kfi_settings);
            return kfi.GetFieldValues(Context, Connection, settings, display_values, hidden_values);
        }

        /// <summary>
        /// The upload's field set with the mapped fields, "Path/Of/Field=Value"
        /// </summary>
        public FieldSet Fields(IUploadDocument upload, Settings upload_settings, params string[] fields)
        {
            var definition = new FieldSetDefinition();
            upload.GetBuiltinUploadFields(Context, Connection, upload_settings, definition);
            // Each "Path/Of/Field=Value" is split at its first '=' into a field path and a value.
            return FieldSet.Create(definition, fields.Select(i => new KeyValuePair<string, string>(Name(i), Value(i))));
        }

        /// <summary>
        /// Uploads scan.pdf of the host's folder with the mapped fields
        /// </summary>
        public ActionResult Upload(string action_id, params string[] fields)
        {
            var upload = Create<IUploadDocument>(action_id, out var settings);
            var document_path = Path.Combine(Folder, "scan.pdf");
            File.WriteAllBytes(document_path, DOCUMENT);
            return upload.UploadDocument(Context, Connection, settings, Fields(upload, settings, fields), document_path, null, null, null);
        }

        /// <summary>
        /// The stored record of the collection whose field has the value (null when none)
        /// </summary>
        public JObject Record(string collection, string field, string value)
        {
            // SingleOrDefault throws when more than one record matches.
            return Organisation[collection].Cast<JObject>().SingleOrDefault(i => (string)i[field] == value);
        }

        public void Dispose()
        {
            Connector.Unload(Context);
            Directory.Delete(Folder, true);
        }

        private static void Apply(Settings settings, params string[] values)
        {
            foreach (var value in values)
                settings[Name(value)].Value = Value(value);
        }

        /// <summary>
        /// For text with no '=', IndexOf gives -1 and Substring throws ArgumentOutOfRangeException.
        /// </summary>
        private static string Name(string name_value)
        {
            return name_value.Substring(0, name_value.IndexOf('='));
        }

        private static string Value(string name_value)
        {
            // Only the first '=' splits the text, so "PrimaryQuery=Name == \"X\"" gives the id
            // PrimaryQuery and the value Name == "X".
            return name_value.Substring(name_value.IndexOf('=') + 1);
        }
    }
}
