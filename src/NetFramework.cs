using System.Formats.Asn1;
using System.Security.Cryptography;
namespace DaldaRo;
/// <summary>
/// What newer Windows Forms generates for Program.Main; net48 has to be told the same by hand.
/// </summary>
static class ApplicationConfiguration
{
    public static void Initialize() { Application.EnableVisualStyles(); Application.SetCompatibleTextRenderingDefault(false); }
}
static class RsaPem
{
    /// <summary>
    /// net48's RSA has no PEM import: this reads the "PUBLIC KEY" SubjectPublicKeyInfo, whose bit
    /// string holds the RSAPublicKey sequence of modulus and exponent.
    /// </summary>
    public static void ImportFromPem(this RSA rsa, string pem)
    {
        var der = Convert.FromBase64String(string.Concat(pem.Split('\n').Select(l => l.Trim()).Where(l => !l.StartsWith("-----"))));
        var info = new AsnReader(der, AsnEncodingRules.DER).ReadSequence();
        info.ReadSequence();
        var key = new AsnReader(info.ReadBitString(out _), AsnEncodingRules.DER).ReadSequence();
        rsa.ImportParameters(new RSAParameters { Modulus = Unsigned(key.ReadIntegerBytes()), Exponent = Unsigned(key.ReadIntegerBytes()) });
    }
    // DER integers carry a leading zero byte when the top bit is set; RSAParameters wants it gone.
    static byte[] Unsigned(ReadOnlyMemory<byte> value) => value.Span[0] == 0 ? value.Slice(1).ToArray() : value.ToArray();
}
