/*
 * A settable value that pushes each assignment to its subscribers, who are kept in an immutable
 * list that is replaced atomically. Subscribing returns a Registration whose Dispose removes that
 * observer, while disposing the property sends OnCompleted to every observer still subscribed. The
 * extension class wraps plain delegates in an observer, so callers can subscribe with lambdas.
 */
using System;
using System.Collections.Immutable;
using System.Threading;

namespace Xamarin.AndroidDesigner.Editor
{
    public class ObservableProperty<T> : IObservable<T>, IDisposable
    {
        T currentValue;
        public T CurrentValue
        {
            get => currentValue;
            set
            {
                // Every assignment notifies, even when the new value equals the old one.
                currentValue = value;
                OnCurrentValueChanged (value);
            }
        }

        /// <summary>
        /// Readers take the current list reference without locking; a subscribe or unsubscribe
        /// during a notification builds a new list and leaves the one being iterated unchanged.
        /// </summary>
        ImmutableList<IObserver<T>> observers = ImmutableList<IObserver<T>>.Empty;

        public IDisposable Subscribe (IObserver<T> observer)
        {
            ImmutableInterlocked.Update (ref observers, os => os.Add (observer));

            return new Registration (this, observer);
        }

        class Registration : IDisposable
        {
            ObservableProperty<T> prop;
            IObserver<T> observer;

            public Registration (ObservableProperty<T> prop, IObserver<T> observer)
            {
                this.prop = prop;
                this.observer = observer;
            }

            public void Dispose ()
            {
                // Clearing both fields below makes a second Dispose do nothing.
                var property = prop;
                var obs = observer;

                if (property != null && obs != null) {
                    ImmutableInterlocked.Update (ref property.observers, os => os.Remove (obs));
                    prop = null;
                    observer = null;
                }
            }
        }

        public void Dispose ()
        {
            // Swapping in the empty list means a second Dispose finds nothing, so each observer
            // gets OnCompleted at most once.
            var os = Interlocked.Exchange (ref observers, ImmutableList<IObserver<T>>.Empty);
            if (os.Count == 0)
                return;

            foreach (var o in os) {
                o.OnCompleted ();
            }
        }

        void OnCurrentValueChanged (T newValue)
        {
            var list = observers;
            foreach (var item in list) {
                item.OnNext (newValue);
            }
        }
    }

    public static class ObservablePropertyExtensions {
        class CallbackObserver<T> : IObserver<T> {
            readonly Action<T> onNext;
            readonly Action onCompleted;
            readonly Action<Exception> onError;

            public CallbackObserver (Action<T> onNext, Action onCompleted, Action<Exception> onError)
            {
                this.onNext = onNext;
                this.onCompleted = onCompleted;
                this.onError = onError;
            }

            public void OnCompleted () => onCompleted?.Invoke ();

            public void OnError (Exception error) => onError?.Invoke (error);

            public void OnNext (T value) => onNext?.Invoke (value);
        }

        /// <summary>
        /// Any of the callbacks may be null, and the observer then ignores that kind of
        /// notification.
        /// </summary>
        public static IDisposable Subscribe<T> (this ObservableProperty<T> property, Action<T> onNext, Action onCompleted = null, Action<Exception> onError = null)
        {
            var observer = new CallbackObserver<T> (onNext, onCompleted, onError);
            return property.Subscribe (observer);
        }
    }
}
