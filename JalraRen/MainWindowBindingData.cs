/*
 * Holds the connect button's text, its enabled state and the connection flag as static properties.
 * Each setter raises StaticPropertyChanged with its own property name, the event WPF listens to
 * when binding static properties. Setting IsConnected also brings COMport.Connected and
 * GARDEREX_Library.COM.Connected into line: when one of them already equals the new value, the
 * other is set to match.
 */
using System;
using System.ComponentModel;

using JalraRen;

namespace JalraRen
{
    public static class MainWindowBindingData
    {
        public static event System.EventHandler<PropertyChangedEventArgs> StaticPropertyChanged;

        private static bool isConnected;
        private static string btnConnectText = "Connect";
        private static bool isConnectedBtnEnabled = true;

        public static string BtnConnectText
        {
            get { return btnConnectText; }
            set { btnConnectText = value;
                StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs("BtnConnectText"));
            }
        }

        public static bool IsConnected
        {
            get { return isConnected; }
            set {
                // The event is raised before the flags are reconciled, so a handler can still see
                // the previous COMport.Connected.
                isConnected = value;
                StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs("IsConnected"));
                // When neither flag already equals the new value, both are left unchanged.
                if (value == true)  //connected
                {
                    if (COMport.Connected == true)
                    {
                        GARDEREX_Library.COM.Connected = true;
                    }
                    else if (GARDEREX_Library.COM.Connected == true)
                    {
                        COMport.SetFlagConnectedManually(true);
                    }

                }
                else    //disconnected
                {
                    if (COMport.Connected == false)
                    {
                        GARDEREX_Library.COM.Connected = false;
                    }
                    else if (GARDEREX_Library.COM.Connected == false)
                    {
                        COMport.SetFlagConnectedManually(false);
                    }
                }
                
            }
        }

        public static bool IsConnectedBtnEnabled
        {
            get { return isConnectedBtnEnabled; }
            set { isConnectedBtnEnabled = value; 
                StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs("IsConnectedBtnEnabled"));
            }
        }
    }
}
