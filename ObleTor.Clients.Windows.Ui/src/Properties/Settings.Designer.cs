namespace ObleTor.Clients.Windows.Ui.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "11.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("https://yourserver.example.com/")]
        public string DefaultServer {
            get {
                return ((string)(this["DefaultServer"]));
            }
            set {
                this["DefaultServer"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("yourserver.example.com")]
        public string DefaultServerName {
            get {
                return ((string)(this["DefaultServerName"]));
            }
            set {
                this["DefaultServerName"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsi=\"http://www.w3.org" +
            "/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" />")]
        public global::System.Collections.Specialized.StringCollection DebugTraceChannels {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["DebugTraceChannels"]));
            }
            set {
                this["DebugTraceChannels"] = value;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"{
	"".txt""	: ""ObleTor.Clients.Windows.Ui.Controls.Previewers.TextPreviewer"",
	"".bmp""	: ""ObleTor.Clients.Windows.Ui.Controls.Previewers.ImagePreviewer"",
	"".gif""	: ""ObleTor.Clients.Windows.Ui.Controls.Previewers.ImagePreviewer"",
	"".jpe""	: ""ObleTor.Clients.Windows.Ui.Controls.Previewers.ImagePreviewer"",
	"".jpeg""	: ""ObleTor.Clients.Windows.Ui.Controls.Previewers.ImagePreviewer"",
	"".jpg""	: ""ObleTor.Clients.Windows.Ui.Controls.Previewers.ImagePreviewer"",
	"".png""	: ""ObleTor.Clients.Windows.Ui.Controls.Previewers.ImagePreviewer"",
	"".tif""	: ""ObleTor.Clients.Windows.Ui.Controls.Previewers.ImagePreviewer"",
	"".tiff""	: ""ObleTor.Clients.Windows.Ui.Controls.Previewers.ImagePreviewer"",
	"".pdf""	: ""ObleTor.Clients.Windows.Ui.Controls.Previewers.PdfPreviewer"",
	"".htm""	: ""ObleTor.Clients.Windows.Ui.Controls.Previewers.HtmlPreviewer"",
	"".html""	: ""ObleTor.Clients.Windows.Ui.Controls.Previewers.HtmlPreviewer""
}")]
        public string PreviewerSettings {
            get {
                return ((string)(this["PreviewerSettings"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("16")]
        public int MaximumHttpConnections {
            get {
                return ((int)(this["MaximumHttpConnections"]));
            }
        }
    }
}
