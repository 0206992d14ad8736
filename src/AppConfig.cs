namespace StockApp
{
    // Réglages de l'application, gardés dans les paramètres utilisateur (Properties/Settings)
    // pour durer d'un lancement à l'autre.
    public static class AppConfig
    {
        public static int LowStockThreshold
        {
            get => Properties.Settings.Default.LowStockThreshold;
            set
            {
                Properties.Settings.Default.LowStockThreshold = value;
                Properties.Settings.Default.Save();
            }
        }
    }
}
