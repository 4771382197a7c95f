/*
 * Builds a 216-character key string from the eight _key fields on the first GetPublicKey call and
 * caches it in PUBLIC_KEY for every later call.
 */
using UnityEngine;

public class PublicKeyGenerator : MonoBehaviour {
    private static string PUBLIC_KEY;
    /// <summary>
    /// Number of characters produced; the loop reads concatenated positions chosen by index XOR 9,
    /// so the concatenation must be long enough to cover them.
    /// </summary>
    private static int ORIGINAL_PUBLIC_KEY_LENGTH = 216;

    public class KeyGroup1 {
        public string _key1 = "_OK}E_?nEAjKMAK<8MBKHMNO]HNI]";
        public string _key2 = "MMY`<Ye^bX:]eNG]kaO}NB#y8`[de";
        public string _key3 = "Jeh^fziMG;Aan#T?:f\\U4JmBhbef";
        public string _key4 = "#nIJDVZUF=|aH\u007FkA@oO4oHeAcvMJc\\\u007Ff";
    }

    public class KeyGroup2{
        public string _key1 = "|DyHUK}]>g]}UdY{}m'm;uXK]HkA[4a\\^";
        public string _key2 = "Xfd4FH^{k#g#mMmG\u007Fvg\\}H4G`FII`yn{";
        public string _key3 = "[Xv'nki`g?y;|XO\\H\u007Fy";
        public string _key4 = "@fhO~:00000000{?HE]MNM";
    }

    private static string CombineEncryptedKey() {
        KeyGroup1 keyGroup1 = new KeyGroup1();
        KeyGroup2 keyGroup2 = new KeyGroup2();
        // The order of the eight parts matters, since each output character is taken from a fixed
        // position in this concatenation.
        return keyGroup1._key1 + keyGroup1._key2 + keyGroup1._key3 + keyGroup1._key4 + keyGroup2._key1 + keyGroup2._key2 + keyGroup2._key3 + keyGroup2._key4;
    }

    public static string GetPublicKey() {
        // Built once; later calls return the cached string.
        if(PUBLIC_KEY == null){
            string newPublicKey = CombineEncryptedKey();
            char[] newCharArray = new char[ORIGINAL_PUBLIC_KEY_LENGTH];
            for (int index = 0; index < ORIGINAL_PUBLIC_KEY_LENGTH; index++) {
                // Output position index reads input position index XOR 9 and XORs that character
                // code with 12: output 0 reads position 9, output 9 reads 0, output 2 reads 11, so
                // reads swap within each block of 16.
                newCharArray[index] = (char)(newPublicKey[index^9]^12);
            }
            PUBLIC_KEY = new string(newCharArray);    
        }
        return PUBLIC_KEY;  
    }
}
