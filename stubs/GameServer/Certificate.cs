// Stand-in for the game's server: its self-signed TLS certificate, trusted through the current user's Root store.
using System;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

static class Certificate
{
    const string Subject = "CN=Game server stand-in";

    /// <summary>
    /// Makes a certificate for 127.0.0.1 and localhost and puts it in the current user's Root store
    /// (replacing earlier ones of this subject), so the client's check passes unchanged.
    /// </summary>
    public static X509Certificate2 CreateAndTrust()
    {
        using RSA key = RSA.Create(2048);
        var request = new CertificateRequest(Subject, key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        var names = new SubjectAlternativeNameBuilder();
        names.AddIpAddress(IPAddress.Loopback);
        names.AddDnsName("localhost");
        request.CertificateExtensions.Add(names.Build());
        request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
        request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyEncipherment, false));

        using X509Certificate2 made = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
        // Re-imported from PFX so that SslStream on Linux gets a usable private key.
        X509Certificate2 certificate = X509CertificateLoader.LoadPkcs12(made.Export(X509ContentType.Pfx), null);

        using var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
        store.Open(OpenFlags.ReadWrite);
        foreach (X509Certificate2 old in store.Certificates.Find(X509FindType.FindBySubjectDistinguishedName, Subject, false))
            store.Remove(old);
        store.Add(X509CertificateLoader.LoadCertificate(certificate.RawData));
        return certificate;
    }
}
