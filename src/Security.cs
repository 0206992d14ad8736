namespace StockApp
{
    // Droits calculés à chaque lecture depuis le rôle de Session.CurrentUser : "Admin" a tous les
    // droits, tout autre rôle connecté les droits d'opérateur, personne de connecté aucun.
    public static class Security
    {
        private static bool IsLoggedIn => Session.CurrentUser != null;
        private static bool IsAdmin => IsLoggedIn && Session.CurrentUser.Role == "Admin";

        public static bool CanStockInOut => IsLoggedIn;
        public static bool CanViewProducts => IsLoggedIn;
        public static bool CanViewHistory => IsLoggedIn;
        public static bool CanViewStats => IsLoggedIn;
        public static bool CanManageProducts => IsAdmin;
        public static bool CanConfig => IsAdmin;
        public static bool CanManageUsers => IsAdmin;
    }
}
