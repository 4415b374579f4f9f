/*
 * Declares delegate signatures for callbacks that take or return one bool, int, string, exception
 * or control, plus two contracts: wizard pages report whether their input is valid, and script
 * preprocessors map text to new text.
 */
using System;
using System.Windows.Forms;

namespace InstallationPackage.Common.Wizard
{
    // callbacks (invokable using from other threads..)
    internal delegate void BooleanCallback(bool value);
    internal delegate void ShowWizardPageDelegate(Control page);
    internal delegate void DelegateVoid();
    internal delegate void DelegateOneInt(int val);
    internal delegate void DelegateException(Exception ex);
    internal delegate void DelegateOneBool(Boolean val);
    internal delegate void DelegateOneString(String text);
    /// <summary>
    /// Pairs a control with the visibility to apply to it.
    /// </summary>
    internal delegate void SetControlVisibilityDelegate(Control control, bool visible);
    internal delegate bool DelegateGetBoolProperty();
    internal delegate string DelegateGetStringProperty();

    // required for all wizard pages.
    public interface IWizardTabPage
    {
        bool Valid();
    }

    public interface IScriptPreprocessor
    {
        string Preprocess(string text);
    }
}
