// Game-server stand-in: Real money and keycodes: orders and receipt validations for Google Play, the App Store, 360, China Mobile, Unicom,
// Play168 and GameView-MOL, 360 author codes and gift keycodes. No store or partner can be reached from here, so every
// order is refused and every receipt, author code and keycode is invalid: nothing is granted for them.
using System;
using System.Collections.Generic;

namespace GameServer
{
    public partial class GameLogic
    {
        const string Unpaid = "-3";

        Dictionary<string, object> OrderProduct(Player p, Dictionary<string, string> f) { return Failed(Unpaid); }
        Dictionary<string, object> ValidateOrderProduct(Player p, Dictionary<string, string> f) { return Failed(Unpaid); }
        Dictionary<string, object> ValidateItemmall(Player p, Dictionary<string, string> f) { return Failed(Unpaid); }
        Dictionary<string, object> ValidateOrderGoogleProduct(Player p, Dictionary<string, string> f) { return Failed(Unpaid); }
        Dictionary<string, object> Order360Product(Player p, Dictionary<string, string> f) { return Failed(Unpaid); }
        Dictionary<string, object> AuthorCodeToToken360(Player p, Dictionary<string, string> f) { return Failed(Unpaid); }
        // the partners' payment notices (payment/168/notify.php, payment/allazo/notify.php): no payment is known here
        public string PaymentNotify(Dictionary<string, string> form) { return Signed(Failed(Unpaid)); }

        Dictionary<string, object> UseKeycodeProduct(Player p, Dictionary<string, string> f) { return Failed(Unpaid); }

        // a test's own grant (in-process only): gold coins a paid order would have brought, to the user's
        // players of every realm, told to the client with its next reply; false when the user has no player
        public bool GiveGoldCoin(string username, int qty)
        {
            bool found = false;
            foreach (var kv in _players)
                if (kv.Key.StartsWith(username + "/", StringComparison.OrdinalIgnoreCase)) { Add(kv.Value, "goldCoin", qty); found = true; }
            return found;
        }
    }
}
