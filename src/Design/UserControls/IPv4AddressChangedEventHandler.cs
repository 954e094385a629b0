using System;
using System.Windows;
using System.Windows.Controls;

namespace brataVia.Design.UserControls
{
    /// <summary>
    /// IPv4AddressChangedEventHandler delegate
    /// </summary>
    public delegate void IPv4AddressChangedEventHandler(Object sender, EventArgs e);
}
