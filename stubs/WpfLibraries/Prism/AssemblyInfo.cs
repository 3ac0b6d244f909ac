// Stand-in for Prism (Prism.Core/Prism.Wpf/Prism.DryIoc) so the WPF app compiles where the real package can't be had; only the members the app uses.
// The real Prism assemblies map these namespaces to the same XML namespace, so
// xmlns:prism="http://prismlibrary.com/" works with the real packages and with this stand-in.
using System.Windows.Markup;

[assembly: XmlnsPrefix("http://prismlibrary.com/", "prism")]
[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Mvvm")]
[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Ioc")]
[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.DryIoc")]
