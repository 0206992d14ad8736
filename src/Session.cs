using System.Collections.Generic;

namespace StockApp
{
    // État de la session ouverte : l'utilisateur connecté, la demande de déconnexion et les
    // produits déjà signalés en stock faible.
    public static class Session
    {
        public static Models.User CurrentUser { get; set; }
        public static bool LogoutRequested { get; set; }
        public static HashSet<int> LowStockAlreadyAlerted { get; } = new HashSet<int>();
    }
}
