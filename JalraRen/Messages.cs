/*
 * Holds fixed status and error texts for the application. sMessageBoxCaption is read once from the
 * assembly's product attribute when the class is first used, and is empty if that attribute is
 * absent. ShowErrorMessage shows a modal box captioned "Error", not that caption.
 */
using System.Reflection;
using System.Windows;

namespace JalraRen
{
    static class Messages
    {


        //define text messages
        public static string sStatusFail = "failed...";
        public static string sStatusSucces = "successful...";
        public static string sMessageBoxCaption = AssemblyProduct;
        public static string sMessageIncorrectValue = "Incorrect value";



        public static string AssemblyProduct
        {
            get
            {
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), false);
                if (attributes.Length == 0)
                {
                    return "";
                }
                return ((AssemblyProductAttribute)attributes[0]).Product;
            }
        }

        public static void ShowErrorMessage(string sMessage)
        {


            MessageBox.Show(sMessage, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }



    }
}
