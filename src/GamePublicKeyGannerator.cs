/*
 * Builds a 216-character string from eight fixed fragments the first time it is asked for, caches
 * it in a static field, and from then on returns that same cached string.
 */
using UnityEngine;

public class GamePublicKeyGannerator : MonoBehaviour {
    private static string PUBLIC_KEY;
    /// <summary>
    /// Only this many characters of the joined fragments are read and returned.
    /// </summary>
    private static int ORIGINAL_PUBLIC_KEY_LENGTH = 216;

    public class KeyGroup1 {
        public string _key1 = "FJ@7NJa@NT4eTD@vVFFRVCEBCFE";
        public string _key2 = "D3FI@V`2DVnELIImFQTi_7FwbbA";
        public string _key3 = "`\u007FNv1T(wcNM~bI>\u007FJQf65fUP(1i";
        public string _key4 = "D7~1R>]eWCb}?mV2DSr2m\u007F(c3oV";
    }

    public class KeyGroup2{
        public string _key1 = "io@TJa]2W?PHoFdwHDmj@Q_t1ro";
        public string _key2 = ">sVVN0TFe\u007FIlw_\u007Fh7N0^D]a`4,a";
        public string _key3 = "JVHc>?SF>sJ}vD?w\u007FaW2Uh}U^Dp";
        public string _key4 = ",3OAf^eTRkCPJ@hCjLuVFEFV]CN";
    }

    private static string CombineEncryptedKey() {
        KeyGroup1 keyGroup1 = new KeyGroup1();
        KeyGroup2 keyGroup2 = new KeyGroup2();
        return keyGroup1._key1 + keyGroup1._key2 + keyGroup1._key3 + keyGroup1._key4 + keyGroup2._key1 + keyGroup2._key2 + keyGroup2._key3 + keyGroup2._key4;
    }

    public static string GetPublicKey() {
        if(PUBLIC_KEY == null){
            string newPublicKey = CombineEncryptedKey();
            char[] newCharArray = new char[ORIGINAL_PUBLIC_KEY_LENGTH];
            for (int index = 0; index < ORIGINAL_PUBLIC_KEY_LENGTH; index++) {
                // Each output character takes the input at a swapped position and XORs it with 7;
                // index^5 only reorders positions inside each aligned block of eight, so index 0
                // reads position 5 and index 2 reads position 7, and every read stays below 216.
                newCharArray[index] = (char)(newPublicKey[index^5]^7);
            }
            PUBLIC_KEY = new string(newCharArray);    
        }
        return PUBLIC_KEY;  
    }
}
