/*
 * Connects the connector SDK to Xero. It declares five connection settings and registers browse,
 * validation and upload providers, each of which is given this connector. All clients it hands out
 * share one cached Xero session. A provider calls CreateApiClient with its settings, which
 * resolves placeholders and reuses the cached session when all five values match. Otherwise it
 * disposes the old session and builds a new private-application API from a consumer and a PFX
 * signing certificate. Unload disposes the cached session.
 */
using System;

using PriraTor.Connectors.Xero.Library.OAuth;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Client.Actions;
using PriraTor.Connectors.Sdk.Core;
using PriraTor.Connectors.Xero.Client.Actions;
using PriraTor.Connectors.Xero.Library;

namespace PriraTor.Connectors.Xero.Client
{
  public class Connector : IConnector
  {
    public Connector()
    {

    }

    /// <summary>
    /// The one cached session that CreateApiClient reuses; it is null before the first successful
    /// connect, after a failed connect, and after Unload.
    /// </summary>
    private XeroSession _currentSession = null;

    public string Id
    {
      get
      {
        return "Xero";
      }
    }

    public string DisplayName
    {
      get
      {
        return "Xero (Legacy OAuth)";
      }
    }

    public string Description
    {
      get
      {
        return "Provides browse and upload functionality for Xero accounting software";
      }
    }

    public string DocumentationPath
    {
      get
      {
        return "PriraTor_Xero_User_Guide.pdf";
      }
    }

    /// <summary>
    /// The same ids declare the settings in SettingDefinitions and read them back in
    /// CreateApiClient, so the two places must stay in step.
    /// </summary>
    private const string APPLICATION_NAME_PARAM_ID = "ApplicationName";
    private const string CONSUMER_KEY_PARAM_ID = "ConsumerKey";
    private const string CONSUMER_SECRET_PARAM_ID = "ConsumerSecret";
    private const string CERTIFICATE_FILE_PARAM_ID = "CertificateFile";
    private const string PASSPHRASE_PARAM_ID = "Passphrase";

    public bool SettingDefinitions(IContext context, ISettings setting_definitions)
    {
      setting_definitions.AddTextSetting(APPLICATION_NAME_PARAM_ID, "Application Name", "The name of the private application registered in Xero");
      setting_definitions.AddTextSetting(CONSUMER_KEY_PARAM_ID, "Consumer Key", "The consumer key generated for the private application registration in Xero");
      setting_definitions.AddPasswordSetting(CONSUMER_SECRET_PARAM_ID, "Consumer Secret", "The consumer secret generated for the private application registration in Xero");
      setting_definitions.AddBrowseSetting(CERTIFICATE_FILE_PARAM_ID, "X509 Certificate", "The PFX file containing the private SSL certificate to use when connecting to Xero");
      // The passphrase setting uses its id as its display label.
      setting_definitions.AddPasswordSetting(PASSPHRASE_PARAM_ID, PASSPHRASE_PARAM_ID, "The passphrase required to open the PFX file (if applicable)");
      return true;
    }

    public enum ActionTypes
    {
      KfiBrowse = 0,
      UploadDocument = 1,
    }

    public void RegisterActions(IContext context, IConnectorActions actions)
    {
      // Each factory captures this connector, so every provider can call back into CreateApiClient
      // and share the cached session.
      actions.RegsiterType<IKfiBrowse, DefaultKfiBrowseProvider>(() => new DefaultKfiBrowseProvider(this));
      actions.RegsiterType<IValidation, DefaultValidationProvider>(() => new DefaultValidationProvider(this));

      // Five providers register under the same IUploadDocument interface, one for each upload
      // shape.
      actions.RegsiterType<IUploadDocument, InvoiceUploadProvider>(() => new InvoiceUploadProvider(this));
      actions.RegsiterType<IUploadDocument, BankTransactionUploadProvider>(() => new BankTransactionUploadProvider(this));
      actions.RegsiterType<IUploadDocument, CreditNoteUploadProvider>(() => new CreditNoteUploadProvider(this));

      actions.RegsiterType<IUploadDocument, BasicInvoiceUploadProvider>(() => new BasicInvoiceUploadProvider(this));
      actions.RegsiterType<IUploadDocument, BasicBankTransactionUploadProvider>(() => new BasicBankTransactionUploadProvider(this));
    }

    public ActionResult Load(IContext context)
    {
      return ActionResult.Sucess;
    }

    public ActionResult Heartbeat(IContext context)
    {
      return ActionResult.Sucess;
    }

    public ActionResult Unload(IContext context)
    {
      // Disposing here means a later CreateApiClient call builds a new session.
      this.CloseSession(context);
      return ActionResult.Sucess;
    }

    /// <summary>
    /// Returns true with a client bound to the cached or a newly built session; on any exception it
    /// logs, sets client to null and returns false instead of throwing. Only the secret and
    /// passphrase are resolved with secure placeholders included.
    /// </summary>
    internal bool CreateApiClient(IContext context, ISettings connection_settings, ActionTypes action_type, out XeroClient client)
    {
      client = null;
      try
      {
        var application_name = context.ReplacePlaceholders(connection_settings[APPLICATION_NAME_PARAM_ID].Value);
        var consumer_key = context.ReplacePlaceholders(connection_settings[CONSUMER_KEY_PARAM_ID].Value);
        var consumer_secret = context.ReplacePlaceholders(connection_settings[CONSUMER_SECRET_PARAM_ID].Value, new ReplacePlaceholderOptions { IncludeSecurePlaceholders = true });
        var cert_file = context.ReplacePlaceholders(connection_settings[CERTIFICATE_FILE_PARAM_ID].Value);
        var passphrase = context.ReplacePlaceholders(connection_settings[PASSPHRASE_PARAM_ID].Value, new ReplacePlaceholderOptions { IncludeSecurePlaceholders = true });

        // Reuse needs all five resolved values to equal the cached ones, compared
        // case-insensitively under the current culture; for example, changing only the certificate
        // path or the passphrase forces a new session.
        if (_currentSession != null &&
            string.Equals(application_name, _currentSession.UserAgent, StringComparison.CurrentCultureIgnoreCase) &&
            string.Equals(consumer_key, _currentSession.Consumer.ConsumerKey, StringComparison.CurrentCultureIgnoreCase) &&
            string.Equals(consumer_secret, _currentSession.Consumer.ConsumerSecret, StringComparison.CurrentCultureIgnoreCase) &&
            string.Equals(cert_file, _currentSession.Certificate.FilePath, StringComparison.CurrentCultureIgnoreCase) &&
            string.Equals(passphrase, _currentSession.Certificate.Password, StringComparison.CurrentCultureIgnoreCase))
        {
          context.LogDebugMessage(LogLevel.Trace, "Reusing existing session: UserAgent=" + application_name + "; ConsumerKey=" + consumer_key);
          client = new XeroClient(context, _currentSession);
          return true;
        }

        // On any mismatch the old session is disposed first, which clears its cache before the
        // replacement is built.
        this.CloseSession(context);
        context.LogDebugMessage(LogLevel.Trace, "Initialising Xero Session");

        var consumer = new global::Xero.Api.Infrastructure.OAuth.Consumer(consumer_key, consumer_secret);
        // The PFX file is loaded here, so a bad path or wrong passphrase throws and lands in the
        // catch below.
        var certificate = new SigningCertificate(cert_file, passphrase);

        context.LogDebugMessage(LogLevel.Trace, "Opening XeroAPI private session: UserAgent=" + application_name + "; ConsumerKey=" + consumer.ConsumerKey);
        var api = PrivateApplication.Create(application_name, consumer, certificate);

        // The session is stored only after the API object has been built, so a failure earlier in
        // this block leaves no new session cached.
        _currentSession = new XeroSession(application_name, consumer, certificate, api);
        client = new XeroClient(context, _currentSession);
        return true;
      }
      catch (Exception ex)
      {
        // Clearing the field makes the next call build a new session instead of comparing against
        // stale values.
        _currentSession = null;

        context.LogException(LogLevel.Error, ex, false);
        context.LogUserErrorMessage("Connect failed - " + ex.Message);
        return false;
      }
    }

    /// <summary>
    /// Disposes and forgets the cached session; an error thrown while disposing is logged and
    /// swallowed, so Unload and reconnects carry on.
    /// </summary>
    private void CloseSession(IContext context)
    {
      try
      {
        if (_currentSession != null)
        {
          _currentSession.Dispose();
          _currentSession = null;
        }
      }
      catch (Exception ex)
      {
        context.LogException(LogLevel.Error, ex, false);
      }
    }
  }
}
