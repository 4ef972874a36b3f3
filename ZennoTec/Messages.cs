namespace ZennoTec
{
    /// <summary>
    /// Status texts the bootloaders of the device library write to their upload log
    /// (the program keeps its own JalraRen.Messages for its screens).
    /// </summary>
    public static class Messages
    {
        public static string sStatusFail = "failed...";
        public static string sStatusSucces = "successful...";
        public static string sAppInfoError = "Application info error...";
    }
}
