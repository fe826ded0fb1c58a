/*
 * Loads a PFX certificate from disk with its passphrase at construction, so a wrong path or
 * passphrase throws at once. It keeps the path and passphrase so callers can compare them with new
 * settings.
 */
using System.Security.Cryptography.X509Certificates;

namespace PriraTor.Connectors.Xero.Library.OAuth
{
  public class SigningCertificate
  {
    readonly X509Certificate2 _certificate;
    readonly string _filePath;
    readonly string _password;

    public SigningCertificate(string file_path, string password)
    {
      _filePath = file_path;
      _password = password;
      _certificate = new X509Certificate2(file_path, password);
    }

    public string FilePath
    {
      get { return _filePath; }
    }

    public string Password
    {
      get { return _password; }
    }

    public X509Certificate2 Certificate
    {
      get { return _certificate; }
    }
  }
}
