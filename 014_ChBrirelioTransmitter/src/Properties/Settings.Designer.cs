using System.CodeDom.Compiler;
using System.Configuration;
using System.Diagnostics;

namespace Ch.Brirelio.Transmitter.Properties
{
  [GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "9.0.0.0")]
  internal sealed class Settings : ApplicationSettingsBase
  {
    private static Settings defaultInstance = (Settings)SettingsBase.Synchronized(new Settings());

    public static Settings Default
    {
      get
      {
        return defaultInstance;
      }
    }

    [ApplicationScopedSetting]
    [DebuggerNonUserCode]
    [SpecialSetting(SpecialSetting.WebServiceUrl)]
    [DefaultSettingValue("http://transmitter-test.example:8001/itserve/lohnstandard/piv/receiver/channel001/services/SalaryDeclaration")]
    public string welmelix_Proxy_SalaryDeclarationService
    {
      get
      {
        return (string)this["welmelix_Proxy_SalaryDeclarationService"];
      }
    }
  }
}
