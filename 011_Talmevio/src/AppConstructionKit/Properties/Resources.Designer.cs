namespace Talmevio.AppConstructionKit.Properties {
    using System;
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    // この class は StronglyTypedResourceBuilder というツールが ResGen または Visual Studio のようなツールを使用して、
    // クラスを再生成しました。
    // メンバーを追加または削除するには、.ResX ファイルを編集して、
    // /str オプションと共に ResGen を実行し直すか、または VS プロジェクトをビルドし直します。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public partial class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   このクラスで使用されているキャッシュされた ResourceManager インスタンスを返します。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Talmevio.AppConstructionKit.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   厳密に型指定されたこのリソース クラスを使用して、すべてのリソース検索に対し、
        ///   現在のスレッドの CurrentUICulture プロパティをオーバーライドします。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   (A) に類似した System.Drawing.Bitmap 型のローカライズされたリソースを検索します。
        /// </summary>
        public static System.Drawing.Bitmap _ {
            get {
                object obj = ResourceManager.GetObject("_", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   (バイト型の) System.Byte[] 型のローカライズされたリソースを検索します。
        /// </summary>
        public static byte[] delete_cursor {
            get {
                object obj = ResourceManager.GetObject("delete_cursor", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        /// <summary>
        ///   (アイコン) に類似した System.Drawing.Bitmap 型のローカライズされたリソースを検索します。
        /// </summary>
        public static System.Drawing.Bitmap errorImage {
            get {
                object obj = ResourceManager.GetObject("errorImage", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   「Menu」 に類似した文字列を検索します。
        /// </summary>
        public static string HamburgerButtonToolTip_Content {
            get {
                return ResourceManager.GetString("HamburgerButtonToolTip_Content", resourceCulture);
            }
        }
        
        /// <summary>
        ///   The User has canceled the login に類似した文字列を検索します。
        /// </summary>
        public static string LoginScreenDefault_CancelButton_ContentText {
            get {
                return ResourceManager.GetString("LoginScreenDefault_CancelButton_ContentText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cancel the login に類似した文字列を検索します。
        /// </summary>
        public static string LoginScreenDefault_CancelButton_TooltipText {
            get {
                return ResourceManager.GetString("LoginScreenDefault_CancelButton_TooltipText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Log in に類似した文字列を検索します。
        /// </summary>
        public static string LoginScreenDefault_LoginButton_ContentText {
            get {
                return ResourceManager.GetString("LoginScreenDefault_LoginButton_ContentText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Login に類似した文字列を検索します。
        /// </summary>
        public static string LoginScreenDefault_LoginButton_TooltipText {
            get {
                return ResourceManager.GetString("LoginScreenDefault_LoginButton_TooltipText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Please Log in に類似した文字列を検索します。
        /// </summary>
        public static string LoginScreenDefault_LoginHeadline_ContentText {
            get {
                return ResourceManager.GetString("LoginScreenDefault_LoginHeadline_ContentText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   User name に類似した文字列を検索します。
        /// </summary>
        public static string LoginScreenDefault_UserName_LabelText {
            get {
                return ResourceManager.GetString("LoginScreenDefault_UserName_LabelText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Type the user name に類似した文字列を検索します。
        /// </summary>
        public static string LoginScreenDefault_UserName_TooltipText {
            get {
                return ResourceManager.GetString("LoginScreenDefault_UserName_TooltipText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   User password に類似した文字列を検索します。
        /// </summary>
        public static string LoginScreenDefault_UserPassword_LabelText {
            get {
                return ResourceManager.GetString("LoginScreenDefault_UserPassword_LabelText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Type the user name に類似した文字列を検索します。
        /// </summary>
        public static string LoginScreenDefault_UserPassword_TooltipText {
            get {
                return ResourceManager.GetString("LoginScreenDefault_UserPassword_TooltipText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「Cancel」 に類似した文字列を検索します。
        /// </summary>
        public static string MessageDialog_Cancel {
            get {
                return ResourceManager.GetString("MessageDialog_Cancel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「No」 に類似した文字列を検索します。
        /// </summary>
        public static string MessageDialog_No {
            get {
                return ResourceManager.GetString("MessageDialog_No", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「Ok」 に類似した文字列を検索します。
        /// </summary>
        public static string MessageDialog_Ok {
            get {
                return ResourceManager.GetString("MessageDialog_Ok", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「Yes」 に類似した文字列を検索します。
        /// </summary>
        public static string MessageDialog_Yes {
            get {
                return ResourceManager.GetString("MessageDialog_Yes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「No File Selected」 に類似した文字列を検索します。
        /// </summary>
        public static string NoSelectionFileName {
            get {
                return ResourceManager.GetString("NoSelectionFileName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「No Image Selected」 に類似した文字列を検索します。
        /// </summary>
        public static string NoSelectionPNG {
            get {
                return ResourceManager.GetString("NoSelectionPNG", resourceCulture);
            }
        }
        
        /// <summary>
        ///   「No Selection」 に類似した文字列を検索します。
        /// </summary>
        public static string NoSelectionText {
            get {
                return ResourceManager.GetString("NoSelectionText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cancel に類似した文字列を検索します。
        /// </summary>
        public static string WaitScreenDefault_CancelButton_ContentText {
            get {
                return ResourceManager.GetString("WaitScreenDefault_CancelButton_ContentText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cancel query に類似した文字列を検索します。
        /// </summary>
        public static string WaitScreenDefault_CancelButton_TooltipText {
            get {
                return ResourceManager.GetString("WaitScreenDefault_CancelButton_TooltipText", resourceCulture);
            }
        }
    }
}
