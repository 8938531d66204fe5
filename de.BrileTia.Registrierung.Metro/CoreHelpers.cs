using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace de.BrileTia.Core
{
    public static class CommandLineArgument
    {
        /// <summary>
        /// Tells whether key, with or without a leading / or -, is among the program's arguments.
        /// </summary>
        public static bool ContainsKey(string key)
        {
            return Environment.GetCommandLineArgs().Skip(1).Any(argument => argument.TrimStart('/', '-') == key);
        }
    }

    public static class Extensions
    {
        /// <summary>
        /// The messages of the exception and of its inner exceptions, one a line.
        /// </summary>
        public static string GetAllMessages(this Exception exception)
        {
            return String.Join(Environment.NewLine, exception.WithInnerExceptions().Select(e => e.Message));
        }

        /// <summary>
        /// Type, message and stack trace of the exception and of its inner exceptions.
        /// </summary>
        public static string ToDetailedString(this Exception exception)
        {
            return String.Join(Environment.NewLine, exception.WithInnerExceptions().Select(e => e.GetType().FullName + ": " + e.Message + Environment.NewLine + e.StackTrace));
        }

        public static List<T> ToOneElementList<T>(this T item)
        {
            return new List<T> { item };
        }

        /// <summary>
        /// Copies each property of T that can be read and written from source to target.
        /// </summary>
        public static void UpdateProperties<T>(this T target, T source)
        {
            foreach (var property in typeof(T).GetProperties().Where(p => p.CanRead && p.CanWrite))
            {
                property.SetValue(target, property.GetValue(source));
            }
        }

        private static IEnumerable<Exception> WithInnerExceptions(this Exception exception)
        {
            for (; exception != null; exception = exception.InnerException)
            {
                yield return exception;
            }
        }
    }

    /// <summary>
    /// The texts of Strings.resx.
    /// </summary>
    public sealed class StringResourceLoader
    {
        private readonly ResourceManager resources = new ResourceManager("de.BrileTia.Registrierung.Metro.Strings", typeof(StringResourceLoader).Assembly);

        public static StringResourceLoader Instance { get; } = new StringResourceLoader();

        public string FindString(string key, params object[] args)
        {
            return String.Format(this.resources.GetString(key), args);
        }
    }
}

namespace de.BrileTia.Core.UI
{
    public abstract class NotifyBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

namespace de.BrileTia.Core.Threading
{
    public static class TaskHelper
    {
        /// <summary>
        /// Runs the code on a new STA thread, as WPF windows need.
        /// </summary>
        public static Task<T> ExecuteInSTAThread<T>(Func<T> code)
        {
            var result = new TaskCompletionSource<T>();
            var thread = new Thread(() =>
            {
                try
                {
                    result.SetResult(code());
                }
                catch (Exception exc)
                {
                    result.SetException(exc);
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            return result.Task;
        }

        /// <summary>
        /// Blocks until the task ends and rethrows its original exception.
        /// </summary>
        public static T WaitForResult<T>(this Task<T> task)
        {
            return task.GetAwaiter().GetResult();
        }
    }
}
