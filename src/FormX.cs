/*
 * A base form for subclasses: on initialisation it translates and adjusts its controls when a root
 * exists, it keeps a nested filling counter, it stores elements by name, and it attaches
 * validators that mark faulty controls and block an OK close.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Splash
{
    public class FormX : Form
    {
        protected internal virtual void InitialiseX()
        {
            if (Globals.Root == null) return;
            Strings.Translate(this, null);
            GUIUtilities.UIFixes(this);
        }

        [DefaultValue(false)]
        public bool Filling { get => m_FillCount > 0; set { if (value) m_FillCount++; else m_FillCount--; } }
        int m_FillCount;

        protected internal virtual void FillUI()
        {
        }

        // UI elements can be registered just once
        Dictionary<String, IElement> Elements = new Dictionary<string, IElement>();
        /// <summary>
        /// With no name, the element must be a Control and its Name is the key; Add throws on a
        /// duplicate name.
        /// </summary>
        protected void RegisterElement(IElement element, string name = null)
        {
            if (String.IsNullOrEmpty(name)) name = (element as Control).Name;
            Elements.Add(name, element);
        }
        protected void RegisterElements(params IElement[] elements)
        {
            foreach (IElement element in elements) RegisterElement(element);
        }
        protected IElement GetElement(string name) => Elements[name];
        protected T GetElement<T>(string name, EventHandler userChangedHandler = null) where T : IElement
        {
            // The handler is attached on every call, so repeated calls add it again.
            if (userChangedHandler != null) Elements[name].UserChanged += userChangedHandler;
            return (T)Elements[name];
        }

        public bool ShowModalX() => ShowDialog() == DialogResult.OK;

        protected ErrorProvider ErrorProvider;
        protected void AddControlValidationX(IElement element, Func<string> validate)
        {
            if (ErrorProvider == null)
            {
                ErrorProvider = new ErrorProvider() { ContainerControl = this };
                // Hooked only once, with the provider, so an OK close is cancelled while any child
                // fails validation.
                FormClosing += (s, e) => { if (DialogResult == DialogResult.OK && !ValidateChildren()) e.Cancel = true; };
            }
            var control = (Control)element; // no conversion as no visual child should be an element
            control.Validating += (s, e) =>
            {
                // A null or empty message clears the control's mark and lets validation pass.
                var error = Strings.Translate(validate());
                ErrorProvider.SetError(control, error??"");
                if (!String.IsNullOrEmpty(error)) e.Cancel = true;
            };
        }

        public virtual void WriteToData(Transaction transaction)
        {

        }
    }
}
