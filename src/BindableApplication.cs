/*
 * Base application class that runs the one-time framework setup and queues UI work in UiActions.
 * Initialize, on the main thread, injects default layout attributes, copies launch options, builds
 * the application view model through the overridable ProvideApplicationVM, runs the subclass's
 * modules and binds the application to that model, then routes incoming UI events into the
 * deferred action queue. If setup throws, the queue is cleared and the application unbound before
 * the exception is rethrown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SolmeTix.Extended.Core;
using SolmeTix.Helpers;
using SolmeTix.TaskDispatching;
using Foundation;
using UIKit;

namespace SolmeTix.Extended.iOS
{
	public abstract class BindableApplication : UIApplication, IApplicationView
	{
		private readonly ApplicationInitialization _initialization = new ApplicationInitialization();
		internal readonly DeferredUiActions UiActions = new DeferredUiActions();

		internal SceneContext SceneContext { get; set; }

		public bool IsInitialized => _initialization.IsInitialized;

		internal bool CanRequestUi => _initialization.CanRequestUi;

		public UISceneConnectionOptions SceneConnectionOptions => SceneContext?.ConnectionOptions;

		internal PageVM CurrentPageVM { get; set; }

		public ApplicationVM Model { get; private set; }

		protected virtual ApplicationVM ProvideApplicationVM()
		{
			return new ApplicationVM();
		}
		
		public Type DefaultNavigationBarType { get; private set; }

		public IDictionary LaunchOptions { get; private set; }

		internal void Initialize(NSDictionary launchOptions, Type defaultNavigationBarType = null)
		{
			if (!NSThread.IsMain)
				throw new InvalidOperationException("Initialize SolmeTix from AppDelegate.FinishedLaunching on the main thread.");

			// A repeat call is accepted only with the same navigation bar type.
			if (IsInitialized && DefaultNavigationBarType != defaultNavigationBarType)
				throw new InvalidOperationException("SolmeTix was already initialized with another navigation bar type.");

			try
			{
				_initialization.Run(() =>
				{
					LayoutAttributesHelper.InjectDefaultAttributes();

					// Null or empty launch options become an empty dictionary rather than null.
					LaunchOptions = launchOptions.IsNullOrEmpty() ? new Dictionary<object, object>() : launchOptions.ToDictionary(x => (object)x.Key, x => (object)x.Value);
					DefaultNavigationBarType = defaultNavigationBarType;

					Model = ProvideApplicationVM();
					Bootstrapper.Run(CreateModules().ToArray());

					FrameBinder.Bind(this, Model);

					IOSIncomingEvents.SetUiDispatcher(action => UiActions.Enqueue(action));
				});
			}
			catch
			{
				// Undoing partial setup lets a later Initialize start from an empty queue and an
				// unbound application.
				UiActions.Clear();
				if (this.IsViewBinded())
					this.Unbind();
				throw;
			}
		}

		internal void WhenWindowReady(Action action, Action cancelled = null)
		{
			// This method only enqueues on the main thread; calls from other threads are posted
			// there first.
			if (NSThread.IsMain)
			{
				UiActions.Enqueue(action, cancelled);
			}
			else
			{
				BeginInvokeOnMainThread(() => UiActions.Enqueue(action, cancelled));
			}
		}

		protected abstract IEnumerable<Module> CreateModules();

		public IKeyboardFrame InitializeKeyboard() => new iOSDefaultKeyboardFrame();
	}
}
