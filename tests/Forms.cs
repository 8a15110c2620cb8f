using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using FahrasApp;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FahrasApp.Tests
{
    internal static class Forms
    {
        /// <summary>
        /// Runs the action and closes each message box or form that it opens, but the main window;
        /// returns each closed form's name and texts.
        /// </summary>
        public static List<string> Close(Action action)
        {
            var closed = new List<string>();
            using (var timer = new Timer { Interval = 200 })
            {
                timer.Tick += (s, e) =>
                {
                    foreach (var form in Application.OpenForms.Cast<Form>().Where(f => !(f is Mainfrm)).ToList())
                    {
                        var texts = form.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance).Select(f => f.GetValue(form) as string);
                        closed.Add(form.GetType().Name + ": " + string.Join(" ", texts));
                        form.Close();
                    }
                };
                timer.Start();
                action();
            }
            return closed;
        }
    }
}
