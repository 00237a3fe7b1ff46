/*
 * Declares user-message operations: long and short alerts, an awaitable titled message, and a
 * three-button alert whose optional callback receives a string.
 */
using System;
using Xamarin.Forms;

namespace RenlaVik.Services
{
    public interface IToastService
    {
        void LongAlert(string message);

        void ShortAlert(string message);

        System.Threading.Tasks.Task ShowMessageAsync(string title,string message);

        void ShowAlertAsync(string title, string message, string button1, string button2, string button3, Action<string>callback = null);
    
}
}
