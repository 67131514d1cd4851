using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Splash.Functions;

namespace Splash
{
    /// <summary>
    /// Access to the application from anywhere: the root application object, notifications between the parts of the
    /// program, and the current values of the parameters (the styles and tool chosen in the palettes)
    /// </summary>
    public static partial class Globals
    {
        /// <summary>The application (without its user interface)</summary>
        public static RootApplication Root;

        /// <summary>The application, with its Windows user interface</summary>
        public static WindowsRoot WindowsRoot => Root as WindowsRoot;

        public const float ANGLE_TOLERANCE = 0.01f;
        public const double DEGREES_90 = Math.PI / 2;

        #region Notifications
        public enum Notifications
        {
            /// <summary>Not a notification: used where none applies</summary>
            Invalid,
            CurrentDocumentChanged,
            CurrentPageChanged,
            CurrentPageSizeChanged,
            SelectionChanged,
            SettingsChanged,
            SettingsReloaded,
            CaretShapeChanged,
            KeyApplicableChanged,
            VerbApplicabilityChanged,
            ProtectionEdited,
            RefreshPDFImport
        }

        private static readonly Dictionary<Notifications, List<System.Action>> g_Listeners = new Dictionary<Notifications, List<System.Action>>();

        /// <summary>Calls every function listening for the notification</summary>
        public static void Notify(Notifications notification)
        {
            if (!g_Listeners.TryGetValue(notification, out List<System.Action> list))
                return;
            foreach (System.Action listener in list.ToList())
                listener();
        }

        /// <param name="callNow">True to call the function straight away as well</param>
        public static void Listen(Notifications notification, System.Action listener, bool callNow = false)
        {
            if (!g_Listeners.TryGetValue(notification, out List<System.Action> list))
                g_Listeners.Add(notification, list = new List<System.Action>());
            if (!list.Contains(listener))
                list.Add(listener);
            if (callNow)
                listener();
        }

        public static void UnListen(Notifications notification, System.Action listener)
        {
            if (g_Listeners.TryGetValue(notification, out List<System.Action> list))
                list.Remove(listener);
        }
        #endregion

        #region Delayed actions and events
        private static readonly Queue<System.Action> g_Delayed = new Queue<System.Action>();

        /// <summary>Runs the function once the current event has been handled (or straight away if there is no user interface)</summary>
        public static void QueueDelayed(System.Action action)
        {
            Form main = Application.OpenForms.Count > 0 ? Application.OpenForms[0] : null;
            if (main == null || !main.IsHandleCreated)
            {
                action();
                return;
            }
            main.BeginInvoke(action);
        }

        private const int STOREDEVENTS = 50;
        private static readonly Queue<string> g_Events = new Queue<string>();

        /// <summary>Records an event, so that the recent events can be included in error reports</summary>
        public static void StoreEvent(string text)
        {
            lock (g_Events)
            {
                g_Events.Enqueue(DateTime.Now.ToString("HH:mm:ss") + " " + text);
                while (g_Events.Count > STOREDEVENTS)
                    g_Events.Dequeue();
            }
        }

        public static IEnumerable<string> RecentEvents
        {
            get
            {
                lock (g_Events)
                    return g_Events.ToList();
            }
        }

        /// <summary>
        /// Marks an operation, so that any error within it is reported with its description
        /// </summary>
        public class Operation : IDisposable
        {
            [ThreadStatic]
            private static Stack<string> g_Current;

            public Operation(string description)
            {
                if (g_Current == null)
                    g_Current = new Stack<string>();
                g_Current.Push(description);
                StoreEvent("Start: " + description);
            }

            /// <summary>The description of the innermost operation in progress on this thread (null if none)</summary>
            public static string Current => g_Current?.Count > 0 ? g_Current.Peek() : null;

            public void Dispose()
            {
                g_Current?.Pop();
            }
        }

        /// <summary>
        /// Reports a problem which does not stop the current operation (e.g. part of a file which cannot be read properly).
        /// The message may contain [Key] texts to translate
        /// </summary>
        /// <param name="permanent">True to write to the permanent log</param>
        public static void NonFatalOperationalError(string message, bool permanent = false)
        {
            message = Strings.Translate(message);
            if (Operation.Current != null)
                message = Operation.Current + ": " + message;
            StoreEvent("Error: " + message);
            ILogger log = permanent ? Root?.LogPermanent : Root?.Log;
            log?.WriteLine(message);
        }
        #endregion

        #region Resources
        /// <summary>A resource of the program by name (null if there is none)</summary>
        public static object GetResource(string name)
        {
            return Resources.AM.ResourceManager.GetString(name);
        }
        #endregion

        #region Actions and parameters
        /// <summary>Does the action, as if the user had chosen it</summary>
        public static void PerformAction(Functions.Action action, ClickPosition.Sources source = ClickPosition.Sources.Irrelevant)
        {
            if (action == null || !action.IsApplicable())
                return;
            EditableView view = WindowsRoot?.Editor?.MainView;
            Verb verb = action as Verb;
            if (verb != null && verb.AbandonsCurrent)
                view?.ConcludeOngoing(true);
            StoreEvent("Action: " + action.GetType().Name + " " + action.PersistValueText);
            Transaction transaction = new Transaction();
            if (verb != null && verb.UseOperationLogic)
            {
                using (new Operation("Verb " + verb.Code))
                    action.Trigger(source, view, transaction);
            }
            else
                action.Trigger(source, view, transaction);
            if (!transaction.Empty && !transaction.Cancelled)
                Root.StoreNewTransaction(transaction, verb?.AutoRefreshAfterTrigger ?? false);
            else if (verb?.AutoRefreshAfterTrigger == true)
                view?.InvalidateAll(InvalidationBuffer.All);
        }

        private static readonly Dictionary<Parameters, int> g_ParameterValues = new Dictionary<Parameters, int>();
        private static readonly Shape.LineStyleC g_DefaultLine = new Shape.LineStyleC();
        private static readonly Shape.FillStyleC g_DefaultFill = new Shape.FillStyleC();
        private static readonly Shape.TextStyleC g_DefaultText = new Shape.TextStyleC();

        /// <summary>The style object holding the current value of the parameter, which is applied to new shapes (null if none)</summary>
        public static Shape.StyleBase StyleParameterDefaultObject(Parameters parameter)
        {
            foreach (Shape.StyleBase style in new Shape.StyleBase[] { g_DefaultLine, g_DefaultFill, g_DefaultText })
                if (style.ApplicableParameters().Contains(parameter))
                    return style;
            return null;
        }

        /// <summary>The current value of the parameter (as chosen in the palettes)</summary>
        public static int ParameterValue(Parameters parameter)
        {
            Shape.StyleBase style = StyleParameterDefaultObject(parameter);
            if (style != null)
                return style.ParameterValue(parameter);
            return g_ParameterValues.TryGetValue(parameter, out int value) ? value : 0;
        }

        /// <summary>Sets the current value of the parameter (which is then used for new shapes)</summary>
        public static void SetParameterValue(int value, Parameters parameter)
        {
            Shape.StyleBase style = StyleParameterDefaultObject(parameter);
            if (style != null)
                style.SetParameterValue(value, parameter, Shape.StyleBase.Reason.UserChanged);
            else
                g_ParameterValues[parameter] = value;
        }

        /// <summary>True if the parameter applies to what the user is working on (the selected shapes, if any)</summary>
        public static bool ParameterApplicable(Parameters parameter)
        {
            Page page = Root?.CurrentPage;
            if (page == null || page.SelectedCount == 0)
                return true;
            return page.SelectedShapes.Any(shape => shape.StyleObjectForParameter(parameter) != null);
        }
        #endregion

        /// <summary>When set, the notes of this version are shown once the main window is open</summary>
        public static float ShowUpgradeNotes;
    }
}
