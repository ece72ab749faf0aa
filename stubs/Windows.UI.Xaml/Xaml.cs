// Stand-in for UWP's XAML framework and window system, with a console in place of mouse, keyboard and screen.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Windows.ApplicationModel.Activation;
using Windows.ApplicationModel.Core;
using Windows.System;
using Windows.UI.Core;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;

namespace Windows.ApplicationModel.Activation
{
    public class LaunchActivatedEventArgs
    {
    }
}

namespace Windows.ApplicationModel.Core
{
    public static class CoreApplication
    {
        public static CoreApplicationView MainView { get; } = new CoreApplicationView();
    }

    public sealed class CoreApplicationView
    {
        public CoreWindow CoreWindow { get; } = new CoreWindow();
    }

    public sealed class CoreWindow
    {
        public CoreDispatcher Dispatcher { get; } = new CoreDispatcher();
    }
}

namespace Windows.System
{
    public enum VirtualKey
    {
        Enter = 13
    }
}

namespace Windows.UI.Core
{
    public enum CoreDispatcherPriority
    {
        Normal
    }

    // Runs queued work and the UI thread's continuations on the UI thread.
    public sealed class CoreDispatcher : SynchronizationContext
    {
        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();

        /// <summary>
        /// The priority is ignored in this stub and every callback joins one first-in first-out
        /// queue, unlike UWP, which runs work in priority order.
        /// </summary>
        public Task RunAsync(CoreDispatcherPriority priority, Action agileCallback)
        {
            var task = new Task(agileCallback);
            this.queue.Add(() => task.RunSynchronously());
            return task;
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            this.queue.Add(() => d(state));
        }

        internal void Run()
        {
            foreach (var action in this.queue.GetConsumingEnumerable())
            {
                action();
            }
        }
    }
}

namespace Windows.UI.ViewManagement
{
    public sealed class InputPane
    {
        public static InputPane GetForCurrentView()
        {
            return new InputPane();
        }

        /// <summary>
        /// Does nothing in this stub, unlike UWP, where it hides the touch keyboard if it is
        /// showing.
        /// </summary>
        public void TryHide()
        {
        }
    }
}

namespace Windows.UI.Xaml
{
    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class RoutedEventArgs
    {
    }

    public enum FocusState
    {
        Programmatic
    }

    public struct Rect
    {
        public double Width;
        public double Height;
    }

    public struct Thickness
    {
        /// <summary>
        /// Right and bottom are dropped in this stub, unlike UWP's Thickness, which keeps all four
        /// sides.
        /// </summary>
        public Thickness(double left, double top, double right, double bottom)
        {
            this.Left = left;
            this.Top = top;
        }

        public double Left;
        public double Top;
    }

    public class FrameworkElement
    {
        public string Name;
        public double Width;
        public double Height;
        public Thickness Margin;

        /// <summary>
        /// Raised in this stub only by the console size command, unlike UWP, which raises
        /// LayoutUpdated after layout passes.
        /// </summary>
        public EventHandler<object> LayoutUpdated;
        public KeyEventHandler KeyDown;

        internal readonly List<FrameworkElement> Named = new List<FrameworkElement>();
    }

    public sealed class Window
    {
        public static Window Current { get; } = new Window();

        /// <summary>
        /// A fixed 800 by 600 here until the size command changes it, unlike UWP, where Bounds
        /// follows the real window.
        /// </summary>
        public Rect Bounds = new Rect { Width = 800, Height = 600 };
        public FrameworkElement Content;

        /// <summary>
        /// Does nothing in this stub, while UWP's Activate brings the window to the foreground and
        /// gives it input focus.
        /// </summary>
        public void Activate()
        {
        }

        // Runs one console line and answers what it prints.
        public static string Input(string line)
        {
            var output = new StringBuilder();
            try
            {
                CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () => Window.Current.Run(line.Split(' ', 3), output)).Wait();
            }
            catch (AggregateException e)
            {
                output.AppendLine(e.InnerException.Message);
            }
            return output.ToString();
        }

        private void Run(string[] words, StringBuilder output)
        {
            var element = this.Content.Named.Find(named => words.Length > 1 && named.Name == words[1]);
            switch (words[0])
            {
                case "click":
                    var button = (Button)element;
                    if (button.IsEnabled)
                    {
                        button.Click(button, new RoutedEventArgs());
                    }
                    break;
                case "type":
                    ((TextBox)element).Text = words.Length > 2 ? words[2] : string.Empty;
                    break;
                case "key":
                    element.KeyDown?.Invoke(element, new KeyRoutedEventArgs { Key = Enum.Parse<VirtualKey>(words[2]) });
                    break;
                case "size":
                    this.Bounds = new Rect { Width = double.Parse(words[1]), Height = double.Parse(words[2]) };
                    this.Content.LayoutUpdated?.Invoke(this.Content, null);
                    break;
                case "show":
                    foreach (var named in this.Content.Named)
                    {
                        var text = named is Button shown ? shown.Content + (shown.IsEnabled ? ", enabled" : ", not enabled") : named.GetType().GetField("Text").GetValue(named);
                        output.AppendLine(string.Format("{0} {1:0.#},{2:0.#} {3:0.#}x{4:0.#}: {5}", named.Name, named.Margin.Left, named.Margin.Top, named.Width, named.Height, text));
                    }
                    break;
            }
        }
    }

    public class Application
    {
        protected virtual void OnLaunched(LaunchActivatedEventArgs args)
        {
        }

        public static void Start(Func<object, Application> callback)
        {
            var dispatcher = CoreApplication.MainView.CoreWindow.Dispatcher;
            SynchronizationContext.SetSynchronizationContext(dispatcher);
            callback(null).OnLaunched(new LaunchActivatedEventArgs());
            new Thread(() =>
            {
                for (var line = Console.ReadLine(); line != null; line = Console.ReadLine())
                {
                    Console.Write(Window.Input(line));
                }
                Environment.Exit(0);
            }) { IsBackground = true }.Start();
            dispatcher.Run();
        }

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            var page = (FrameworkElement)component;
            var root = XElement.Load(page.GetType().Assembly.GetManifestResourceStream(resourceLocator.AbsolutePath.TrimStart('/')));
            foreach (var node in root.DescendantsAndSelf())
            {
                var element = node == root ? page : (FrameworkElement)Activator.CreateInstance(Type.GetType("Windows.UI.Xaml.Controls." + node.Name.LocalName));
                foreach (var attribute in node.Attributes())
                {
                    var field = element.GetType().GetField(attribute.Name.ToString());
                    field?.SetValue(element, field.FieldType.IsSubclassOf(typeof(Delegate)) ? Delegate.CreateDelegate(field.FieldType, page, attribute.Value) : Convert.ChangeType(attribute.Value, field.FieldType));
                }
                element.Name = (string)node.Attribute(XName.Get("Name", "http://schemas.microsoft.com/winfx/2006/xaml"));
                if (node != root && element.Name != null)
                {
                    page.Named.Add(element);
                    page.GetType().GetField(element.Name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(page, element);
                }
            }
        }
    }
}

namespace Windows.UI.Xaml.Controls
{
    public class Control : FrameworkElement
    {
        public bool IsEnabled = true;

        /// <summary>
        /// Does nothing in this stub, unlike UWP, which tries to move input focus to the control.
        /// </summary>
        public void Focus(FocusState value)
        {
        }
    }

    public class Page : Control
    {
        protected void InitializeComponent()
        {
            Application.LoadComponent(this, new Uri("ms-appx:///" + this.GetType().Name + ".xaml"));
        }
    }

    public class Grid : FrameworkElement
    {
    }

    public class TextBlock : FrameworkElement
    {
        public string Text = string.Empty;
    }

    public class TextBox : Control
    {
        public string Text = string.Empty;
    }

    public class Button : Control
    {
        public object Content;
        public RoutedEventHandler Click;
    }
}

namespace Windows.UI.Xaml.Input
{
    public delegate void KeyEventHandler(object sender, KeyRoutedEventArgs e);

    public sealed class KeyRoutedEventArgs : RoutedEventArgs
    {
        public VirtualKey Key;
    }
}
