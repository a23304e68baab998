/*
 * Signs outgoing byte payloads with an RSA private key read from a PEM file, and checks incoming
 * payloads against a public key read from a PEM file, hashing with SHA-256 both ways. SignData
 * takes the key path and password from a configuration section that GetSigningConfig loads and
 * caches. VerifyData takes the certificate path from appSettings. Both sides use one layout: a
 * 4-byte signature length, then the signature, then the original data. Either side passes data
 * through unchanged when its setting is empty. BouncyCastle parses the PEM text, and the resulting
 * parameters are loaded into RSACryptoServiceProvider.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using System.Configuration;
using System.Security.Cryptography.X509Certificates;
using System.Xml.XPath;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Crypto.Parameters;

namespace Csla.Security
{
    /// <summary>
    /// This class will verify the signed data
    /// </summary>
    static class WSDataPortalVerifier
    {
        /// <summary>
        /// Filled by the first GetSigningConfig call that finds the section. A null result is not
        /// kept, so the lookup repeats until the section exists.
        /// </summary>
        static WSDataPortalVerifierConfigSection _cmwps;

        public static Byte[] SignData(Byte[] data)
        {
            var config = WSDataPortalVerifier.GetSigningConfig();
            // With no section or an empty key path, the data goes out unsigned and unframed.
            string signingKey = config == null ? string.Empty : config.SigningKey;
            if (!string.IsNullOrEmpty(signingKey))
            {
                var signedData = HashAndSignBytes(data, signingKey, config.SigningKeyPassword);
                // Example: a 2048-bit key gives a 256-byte signature, so a 10-byte payload becomes
                // 4 + 256 + 10 = 270 bytes. VerifyData reads the prefix back with the same
                // BitConverter byte order.
                return BitConverter.GetBytes(signedData.Length).Concat(signedData).Concat(data).ToArray();
            }
            else
                return data;
        }

        public static bool VerifyData(byte[] data, out byte[] verifiedData)
        {
            // Without this setting, every input is reported as verified and returned as-is.
            string verificationFile = ConfigurationManager.AppSettings.Get("VerificationCertificate");
            if (string.IsNullOrEmpty(verificationFile))
            {
                verifiedData = data;
                return true;
            }

            // Example: if the first four bytes decode to 256, bytes 4 to 259 are the signature and
            // everything from byte 260 on is the payload.
            int signedLength = BitConverter.ToInt32(data.Take(4).ToArray(), 0);

            var signedData = data.Skip(4).Take(signedLength).ToArray();
            var dataWOLength = data.Skip(4 + signedLength).ToArray();
            // The payload is assigned before the check, so callers receive it whatever the result.
            verifiedData = dataWOLength;
            return VerifySignedHash(dataWOLength, signedData, verificationFile);
        }

        static Byte[] HashAndSignBytes(Byte[] data, string pemFile, string password)
        {
            // Exporting with true includes the private exponents, so the PEM file must hold a
            // private key.
            RSAParameters RSAParams = GetRSAProviderFromPemFile(pemFile, password).ExportParameters(true);
            return HashAndSignBytes(data, RSAParams);
        }

        static WSDataPortalVerifierConfigSection GetSigningConfig()
        {
            if (_cmwps == null)
            {
                var configuration = System.Configuration.ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                var cmwps = (WSDataPortalVerifierConfigSection)configuration.GetSection("cmws");
                // If the section holds a password and is not yet encrypted, it is encrypted with
                // the DPAPI provider and written back to the executable's config file. Later reads
                // then find it protected and skip this step.
                if (cmwps != null && (!string.IsNullOrEmpty(cmwps.SigningKeyPassword) && !cmwps.SectionInformation.IsProtected))
                {
                    cmwps.SectionInformation.ProtectSection("DataProtectionConfigurationProvider");
                    cmwps.SectionInformation.ForceSave = true;
                    configuration.Save(ConfigurationSaveMode.Full);
                }
                _cmwps = cmwps;
            }
            return _cmwps;
        }

        /// <summary>
        /// Simple password-based finder used when loading the private key.
        /// </summary>
        private class Pwd : IPasswordFinder
        {
            private char[] _pwd;

            /// <summary>
            /// Holds the password characters that the PEM reader asks for when it meets an
            /// encrypted key.
            /// </summary>
            public Pwd(string pwd)
            {
                _pwd = pwd.ToCharArray();
            }

            public char[] GetPassword()
            {
                return _pwd;
            }
        }

        /// <summary>
        /// Only the first PEM object is read. A key pair is reduced to its private half, a private
        /// CRT key is imported in full, and anything else is treated as a certificate or a bare
        /// public key.
        /// </summary>
        public static RSACryptoServiceProvider GetRSAProviderFromPem(string pemstr, string password)
        {

            var rsaKey = new RSACryptoServiceProvider(new CspParameters() { KeyContainerName = "MyKeyContainer" });
            Func<RSACryptoServiceProvider, object, RSACryptoServiceProvider> importPublicKey = (rcsp, obj) => {
                // Public key
                AsymmetricKeyParameter asymKey = null;
                if (obj is Org.BouncyCastle.X509.X509Certificate)
                {
                    asymKey = (obj as Org.BouncyCastle.X509.X509Certificate).GetPublicKey();
                }
                else if (obj is RsaKeyParameters)
                {
                    asymKey = obj as RsaKeyParameters;
                }
                var publicParameters = DotNetUtilities.ToRSAParameters((RsaKeyParameters)asymKey);
                rcsp.ImportParameters(publicParameters);
                return rsaKey;
            };
            Func<RSACryptoServiceProvider, RsaPrivateCrtKeyParameters, RSACryptoServiceProvider> importPrivateKey = (rcsp, rkp) =>
            {
                var privateParameters = DotNetUtilities.ToRSAParameters(rkp);
                rcsp.ImportParameters(privateParameters);
                return rsaKey;
            };

            PemReader pem;
            // With no password, the reader gets no password finder, so only unencrypted PEM text
            // can be read.
            if (!String.IsNullOrEmpty(password))
            {
                pem = new PemReader(new StringReader(pemstr), new Pwd(password));
            }
            else
            {
                pem = new PemReader(new StringReader(pemstr));
            }

            var ob = pem.ReadObject();
            // A traditional "RSA PRIVATE KEY" file is read as a key pair; its private half signs.
            if (ob is AsymmetricCipherKeyPair)
                ob = ((AsymmetricCipherKeyPair)ob).Private;
            if (ob is RsaPrivateCrtKeyParameters)
                return importPrivateKey(rsaKey, ob as RsaPrivateCrtKeyParameters);
            else
                return importPublicKey(rsaKey, ob);
        }

        static RSACryptoServiceProvider GetRSAProviderFromPemFile(String pemfile, String password)
        {
            // Trim strips surrounding whitespace and blank lines before parsing.
            var pemstr = File.ReadAllText(pemfile).Trim();
            return GetRSAProviderFromPem(pemstr, password);
        }

        static Byte[] HashAndSignBytes(Byte[] DataToSign, RSAParameters Key)
        {
            try
            {
                RSACryptoServiceProvider RSAalg = new RSACryptoServiceProvider();

                RSAalg.ImportParameters(Key);

                // Hashes the data with SHA-256 and signs the hash. A CryptographicException is
                // written to the console and turned into a null result.
                return RSAalg.SignData(DataToSign, SHA256.Create());
            }
            catch (CryptographicException e)
            {
                Console.WriteLine(e.Message);

                return null;
            }
        }

        public static bool VerifySignedHash(Byte[] DataToVerify, Byte[] SignedData, String certfile)
        {
            var rsa = GetRSAProviderFromPemFile(certfile, string.Empty);
            // Only the public half is exported, so the certificate file needs no password.
            RSAParameters Key = rsa.ExportParameters(false);

            return VerifySignedHash(DataToVerify, SignedData, Key);
        }

        static bool VerifySignedHash(Byte[] DataToVerify, Byte[] SignedData, RSAParameters Key)
        {
            try
            {
                RSACryptoServiceProvider RSAalg = new RSACryptoServiceProvider();

                RSAalg.ImportParameters(Key);

                // Returns false both for a signature mismatch and for a CryptographicException.
                return RSAalg.VerifyData(DataToVerify, SHA256.Create(), SignedData);
            }
            catch (CryptographicException e)
            {
                Console.WriteLine(e.Message);

                return false;
            }
        }

    }

    /// <summary>
    /// Defines the two string attributes of the "cmws" section: the path of the signing PEM file
    /// and its password.
    /// </summary>
    public class WSDataPortalVerifierConfigSection : ConfigurationSection
    {
        [ConfigurationProperty("SigningKey")]
        public string SigningKey
        {
            get
            {
                return (string)this["SigningKey"];
            }
            set
            {
                this["SigningKey"] = value;
            }
        }

        [ConfigurationProperty("SigningKeyPassword")]
        public string SigningKeyPassword
        {
            get
            {
                return (string)this["SigningKeyPassword"];
            }
            set
            {
                this["SigningKeyPassword"] = value;
            }
        }
    }
}
