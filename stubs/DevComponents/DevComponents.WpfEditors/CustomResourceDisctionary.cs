// Stand-in for DevComponents.WpfEditors.CustomResourceDisctionary (class) of the DevComponents WPF controls: declarations written from their callers in the report designer's copy of the controls; not the controls themselves.
namespace DevComponents.WpfEditors
{
    public class CustomResourceDisctionary : global::System.Windows.ResourceDictionary
    {
    }
}
