using System;
using System.Text;
using System.Security.Cryptography;

namespace WDServicio
{
    public class HashEncript
    {
        /// <summary>
        /// Returns Base64 of the 32-byte SHA-256 digest of password-then-salt, followed by the salt
        /// bytes themselves.
        /// </summary>
        public string ComputeHash(string plainText, byte[] saltBytes)
        {
            // If salt is not specified, generate it.
            if (saltBytes == null)
            {
                // Define min and max salt sizes.
                var minSaltSize = 4;
                var maxSaltSize = 8;

                // Génère un nombre aléatoire en taille de sel.
                Random random = new Random();
                // The upper bound is exclusive, so salts are 4 to 7 bytes, all non-zero.
                var saltSize = random.Next(minSaltSize, maxSaltSize);

                // Alloue un tableau pour le sel.
                 saltBytes = new byte[saltSize];
                                

                // Initialize a random number generator.
                var rng = new RNGCryptoServiceProvider();

               // en mettant des valeurs du tableau saltbytes aléatoirement.
                rng.GetNonZeroBytes(saltBytes);               
                
            }

            // Convertit un mot de passe en tableau de byte.
            byte[] passwordBytes = Encoding.UTF8.GetBytes(plainText);
           
            // Example: "abc" (3 bytes) with a 5-byte salt hashes 8 bytes. The result is 32 + 5 =
            // 37 bytes, or 52 Base64 characters.
            byte[] agregadoBytes = new byte[passwordBytes.Length + saltBytes.Length];

            // Ajouter les octets du mot de passe au tableau aggregdBytes.

            for (int i = 0; i < passwordBytes.Length; i++) agregadoBytes[i] = passwordBytes[i];
            
            // ajout du tableau SALT 
            for (int i = 0; i < saltBytes.Length; i++) agregadoBytes[passwordBytes.Length + i] = saltBytes[i];

            // compute le hash.

            HashAlgorithm hash = new SHA256Managed();            
            byte[] hashBytes = hash.ComputeHash(agregadoBytes);

            // Alloue un tableau pour la valeur hash
            byte[] hashWithSaltBytes = new byte[hashBytes.Length +
                                                saltBytes.Length];

            //  Copie des byte de hash.
            for (int i = 0; i < hashBytes.Length; i++)  hashWithSaltBytes[i] = hashBytes[i];         
            
            // Append bytes du sel.
            for (int i = 0; i < saltBytes.Length; i++)
                hashWithSaltBytes[hashBytes.Length + i] = saltBytes[i];

            // Convertit le tableau byte en string base 64 encoded.
            string hashValue = Convert.ToBase64String(hashWithSaltBytes);

            // Renvoi du mot de passe hashé.
            return hashValue;
        }
        public bool VerifyHash(string plainText,  string hashValue)
        {
           
            // Throws FormatException when the stored text is not valid Base64.
            byte[] hashWithSaltBytes = Convert.FromBase64String(hashValue);

            // Definit le nombre de bit du hash en SHA256.
            int hashSizeInBits = 256;

           
            int hashSizeInBytes = hashSizeInBits / 8;
      
            // Anything shorter than one digest cannot be a stored hash. Exactly 32 bytes gives an
            // empty, non-null salt, which ComputeHash uses as-is without generating a new one.
            if (hashWithSaltBytes.Length < hashSizeInBytes) return false;         

            //  object byte size to hold salt.
            byte[] saltBytes = new byte[hashWithSaltBytes.Length - hashSizeInBytes];
            
            for (int i = 0; i < saltBytes.Length; i++)
                saltBytes[i] = hashWithSaltBytes[hashSizeInBytes + i];
            
            // Compute le hash sur le mot de pass de texte clair avec POur SALT. 
            string expectedHashString = ComputeHash(plainText, saltBytes);
            
            // si les resultats se correspondent.
            return (hashValue == expectedHashString);
           
 
        }

    }
}
