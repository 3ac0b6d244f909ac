// Stand-in for MahApps.Metro so the WPF app compiles where the real package can't be had; only the members the app uses.
// The real MahApps.Metro maps both namespaces to this XML namespace, so
// xmlns:mah="http://metro.mahapps.com/winfx/xaml/controls" (and a Dialog: prefix on the same URI)
// works with the real package and with this stand-in.
using System.Windows.Markup;

[assembly: XmlnsPrefix("http://metro.mahapps.com/winfx/xaml/controls", "mah")]
[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]
[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls.Dialogs")]
