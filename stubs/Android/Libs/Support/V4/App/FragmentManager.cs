// Stands in for the Support V4 FragmentManager and FragmentTransaction.
using System;
using System.Collections.Generic;
using Android.OS;
using Android.Views;

namespace Android.Support.V4.App
{
    /// <summary>
    /// Keeps the fragments added to one activity, moves them through their lifecycle with the
    /// activity's, and finds them again by id or tag. Committed transactions run on the main thread.
    /// </summary>
    public class FragmentManager : Java.Lang.Object
    {
        /// <summary>Not created (or destroyed).</summary>
        internal const int Initializing = 0;

        /// <summary>Created, without a view.</summary>
        internal const int Created = 1;

        /// <summary>The view is made and the activity is created.</summary>
        internal const int ActivityCreated = 2;

        /// <summary>Visible.</summary>
        internal const int Started = 3;

        /// <summary>In the foreground.</summary>
        internal const int Resumed = 4;

        private readonly List<Fragment> _added = new List<Fragment>();
        private readonly List<FragmentTransaction> _pending = new List<FragmentTransaction>();
        private int _state = Initializing;
        private bool _executing;
        private bool _executionPosted;
        private bool _stateSaved;

        /// <summary>
        /// Creates the manager of <paramref name="host"/>'s fragments.
        /// </summary>
        internal FragmentManager(FragmentActivity host)
        {
            HostActivity = host;
        }

        /// <summary>
        /// The activity whose fragments this manager keeps.
        /// </summary>
        internal FragmentActivity HostActivity { get; }

        /// <summary>
        /// The fragments currently added, in the order they were added.
        /// </summary>
        public IList<Fragment> Fragments => new List<Fragment>(_added);

        /// <summary>
        /// Starts a transaction on this manager's fragments.
        /// </summary>
        public FragmentTransaction BeginTransaction()
        {
            return new FragmentTransaction(this);
        }

        /// <summary>
        /// Finds the most recently added fragment with the id (its container's, or its layout tag's), or null.
        /// </summary>
        public Fragment FindFragmentById(int id)
        {
            return _added.FindLast(fragment => fragment.FragmentId == id);
        }

        /// <summary>
        /// Finds the most recently added fragment with the given tag, or null.
        /// </summary>
        public Fragment FindFragmentByTag(string tag)
        {
            if (tag == null)
            {
                return null;
            }

            return _added.FindLast(fragment => fragment.Tag == tag);
        }

        /// <summary>
        /// Adds a fragment met as a &lt;fragment&gt; tag while inflating a layout: it is created at once, and its view
        /// (given the tag's id) is returned for the inflater to put in the tag's place.
        /// </summary>
        internal Android.Views.View AddFromLayout(Fragment fragment, int id, string tag, ViewGroup parent)
        {
            Attach(fragment, parent?.Id ?? 0, id, tag, true);

            MoveToState(fragment, Created);
            var view = InflateView(fragment, parent, created =>
            {
                if (created.Id == Android.Views.View.NoId)
                {
                    created.Id = id;
                }
            });

            if (_state > Created)
            {
                MoveToState(fragment, _state);
            }

            return view;
        }

        /// <summary>
        /// Queues a committed transaction; it runs on the main thread. Without <paramref name="allowStateLoss"/> it fails once the activity has saved its state.
        /// </summary>
        internal int Enqueue(FragmentTransaction transaction, bool allowStateLoss)
        {
            if (!allowStateLoss && _stateSaved)
            {
                throw new InvalidOperationException("Can not perform this action after onSaveInstanceState");
            }

            lock (_pending)
            {
                _pending.Add(transaction);
                if (!_executionPosted)
                {
                    _executionPosted = true;
                    Android.App.Host.Post(ExecutePendingActions);
                }
            }

            return -1;
        }

        /// <summary>
        /// Runs the committed transactions that wait (on the main thread).
        /// </summary>
        internal void ExecutePendingActions()
        {
            if (_executing)
            {
                return;
            }

            while (true)
            {
                List<FragmentTransaction> transactions;
                lock (_pending)
                {
                    _executionPosted = false;
                    if (_pending.Count == 0)
                    {
                        return;
                    }

                    transactions = new List<FragmentTransaction>(_pending);
                    _pending.Clear();
                }

                _executing = true;
                try
                {
                    foreach (var transaction in transactions)
                    {
                        Execute(transaction.Operations);
                    }
                }
                finally
                {
                    _executing = false;
                }
            }
        }

        /// <summary>The activity was created.</summary>
        internal void DispatchCreate()
        {
            _stateSaved = false;
            DispatchStateChange(Created);
        }

        /// <summary>The activity's OnCreate is over: fragments make their views.</summary>
        internal void DispatchActivityCreated()
        {
            _stateSaved = false;
            DispatchStateChange(ActivityCreated);
        }

        /// <summary>The activity started.</summary>
        internal void DispatchStart()
        {
            _stateSaved = false;
            DispatchStateChange(Started);
        }

        /// <summary>The activity resumed.</summary>
        internal void DispatchResume()
        {
            _stateSaved = false;
            DispatchStateChange(Resumed);
        }

        /// <summary>The activity paused.</summary>
        internal void DispatchPause()
        {
            DispatchStateChange(Started);
        }

        /// <summary>The activity stopped.</summary>
        internal void DispatchStop()
        {
            _stateSaved = true;
            DispatchStateChange(ActivityCreated);
        }

        /// <summary>The activity is destroyed.</summary>
        internal void DispatchDestroy()
        {
            ExecutePendingActions();
            DispatchStateChange(Initializing);
        }

        /// <summary>The activity saves its state: each created fragment saves its own.</summary>
        internal void SaveAllState()
        {
            ExecutePendingActions();
            foreach (var fragment in new List<Fragment>(_added))
            {
                if (fragment.State >= Created)
                {
                    fragment.OnSaveInstanceState(new Bundle());
                }
            }

            _stateSaved = true;
        }

        /// <summary>The activity is active again: commits are allowed.</summary>
        internal void NoteStateNotSaved()
        {
            _stateSaved = false;
        }

        private void DispatchStateChange(int state)
        {
            _state = state;
            _executing = true;
            try
            {
                foreach (var fragment in new List<Fragment>(_added))
                {
                    MoveToState(fragment, state);
                }
            }
            finally
            {
                _executing = false;
            }

            ExecutePendingActions();
        }

        private void Execute(IEnumerable<FragmentTransaction.Operation> operations)
        {
            foreach (var operation in operations)
            {
                var fragment = operation.Fragment;
                switch (operation.Kind)
                {
                    case FragmentTransaction.OperationKind.Add:
                        if (_added.Contains(fragment))
                        {
                            throw new InvalidOperationException("Fragment already added: " + fragment);
                        }

                        Attach(fragment, operation.ContainerId, operation.ContainerId, operation.Tag ?? fragment.Tag, false);
                        MoveToState(fragment, _state);
                        break;

                    case FragmentTransaction.OperationKind.Remove:
                        if (_added.Remove(fragment))
                        {
                            fragment.IsAdded = false;
                            MoveToState(fragment, Initializing);
                        }

                        break;

                    case FragmentTransaction.OperationKind.Hide:
                    case FragmentTransaction.OperationKind.Show:
                        var hide = operation.Kind == FragmentTransaction.OperationKind.Hide;
                        if (fragment.IsHidden != hide)
                        {
                            fragment.IsHidden = hide;
                            if (fragment.View != null)
                            {
                                fragment.View.Visibility = hide ? ViewStates.Gone : ViewStates.Visible;
                            }
                        }

                        break;
                }
            }
        }

        /// <summary>
        /// Moves a fragment up or down its lifecycle, one step at a time, calling its lifecycle methods.
        /// </summary>
        private void MoveToState(Fragment fragment, int state)
        {
            while (fragment.State < state)
            {
                switch (fragment.State)
                {
                    case Initializing:
                        fragment.Activity = HostActivity;
                        fragment.FragmentManager = this;
                        fragment.PerformAttach();
                        fragment.State = Created;
                        fragment.OnCreate(null);
                        break;

                    case Created:
                        if (!fragment.FromLayout)
                        {
                            CreateView(fragment);
                        }

                        fragment.State = ActivityCreated;
                        fragment.OnActivityCreated(null);
                        break;

                    case ActivityCreated:
                        fragment.State = Started;
                        fragment.OnStart();
                        break;

                    case Started:
                        fragment.State = Resumed;
                        fragment.OnResume();
                        break;
                }
            }

            while (fragment.State > state)
            {
                switch (fragment.State)
                {
                    case Resumed:
                        fragment.State = Started;
                        fragment.OnPause();
                        break;

                    case Started:
                        fragment.State = ActivityCreated;
                        fragment.OnStop();
                        break;

                    case ActivityCreated:
                        fragment.State = Created;
                        fragment.PerformDestroyView();
                        fragment.OnDestroyView();
                        if (fragment.View?.Parent is ViewGroup parent)
                        {
                            parent.RemoveView(fragment.View);
                        }

                        fragment.View = null;
                        break;

                    case Created:
                        fragment.State = Initializing;
                        fragment.OnDestroy();
                        fragment.PerformDetach();
                        fragment.Activity = null;
                        fragment.FragmentManager = null;
                        break;
                }
            }
        }

        private void CreateView(Fragment fragment)
        {
            ViewGroup container = null;
            if (fragment.ContainerId != 0)
            {
                container = HostActivity.FindViewById(fragment.ContainerId) as ViewGroup;
                if (container == null)
                {
                    var name = Android.Content.Res.ResourceTable.GetName(fragment.ContainerId) ?? "unknown";
                    throw new ArgumentException("No view found for id 0x" + fragment.ContainerId.ToString("x") + " (" + name + ") for fragment " + fragment.GetType().Name);
                }
            }

            InflateView(fragment, container, view =>
            {
                if (container != null)
                {
                    container.AddView(view);
                }

                if (fragment.IsHidden)
                {
                    view.Visibility = ViewStates.Gone;
                }
            });
        }

        /// <summary>
        /// Marks <paramref name="fragment"/> added to this manager, shown, with the given ids and tag.
        /// </summary>
        private void Attach(Fragment fragment, int containerId, int fragmentId, string tag, bool fromLayout)
        {
            fragment.FromLayout = fromLayout;
            fragment.FragmentId = fragmentId;
            fragment.ContainerId = containerId;
            fragment.Tag = tag;
            fragment.FragmentManager = this;
            fragment.IsHidden = false;
            fragment.IsAdded = true;
            _added.Add(fragment);
        }

        /// <summary>
        /// Has the fragment make its view (under <paramref name="container"/>) and keeps it; a view made is
        /// handed to <paramref name="place"/>, then to OnViewCreated. Returns the view, or null.
        /// </summary>
        private Android.Views.View InflateView(Fragment fragment, ViewGroup container, Action<Android.Views.View> place)
        {
            var view = fragment.OnCreateView(fragment.PerformGetLayoutInflater(null), container, null);
            fragment.View = view;
            if (view != null)
            {
                place(view);
                fragment.OnViewCreated(view, null);
            }

            return view;
        }
    }

    /// <summary>
    /// A set of fragment operations applied together once committed.
    /// </summary>
    public class FragmentTransaction : Java.Lang.Object
    {
        private readonly FragmentManager _manager;
        private readonly List<Operation> _operations = new List<Operation>();
        private bool _committed;

        /// <summary>
        /// Starts an empty transaction on <paramref name="manager"/>.
        /// </summary>
        internal FragmentTransaction(FragmentManager manager)
        {
            _manager = manager;
        }

        /// <summary>
        /// The recorded operations, in order.
        /// </summary>
        internal IReadOnlyList<Operation> Operations => _operations;

        /// <summary>
        /// Adds a fragment that has no container view (e.g. a dialog).
        /// </summary>
        public FragmentTransaction Add(Fragment fragment, string tag)
        {
            return Add(0, fragment, tag);
        }

        /// <summary>
        /// Adds a fragment into the container view with the given id.
        /// </summary>
        public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag)
        {
            if (fragment.Tag != null && tag != null && fragment.Tag != tag && fragment.IsAdded)
            {
                throw new InvalidOperationException("Can't change tag of fragment " + fragment + ": was " + fragment.Tag + " now " + tag);
            }

            fragment.FragmentManager = _manager;
            _operations.Add(new Operation(OperationKind.Add, fragment, containerViewId, tag));
            return this;
        }

        /// <summary>
        /// Hides an added fragment.
        /// </summary>
        public FragmentTransaction Hide(Fragment fragment)
        {
            _operations.Add(new Operation(OperationKind.Hide, fragment, 0, null));
            return this;
        }

        /// <summary>
        /// Shows a hidden fragment again.
        /// </summary>
        public FragmentTransaction Show(Fragment fragment)
        {
            _operations.Add(new Operation(OperationKind.Show, fragment, 0, null));
            return this;
        }

        /// <summary>
        /// Removes an added fragment.
        /// </summary>
        public FragmentTransaction Remove(Fragment fragment)
        {
            _operations.Add(new Operation(OperationKind.Remove, fragment, 0, null));
            return this;
        }

        /// <summary>
        /// Sets the animations played for the fragments that enter and exit.
        /// </summary>
        public FragmentTransaction SetCustomAnimations(int enter, int exit)
        {
            return this;
        }

        /// <summary>
        /// Queues the operations to run on the main thread; fails once the activity has saved its state.
        /// </summary>
        public int Commit()
        {
            return CommitInternal(false);
        }

        /// <summary>
        /// Like <see cref="Commit"/>, also after the activity has saved its state.
        /// </summary>
        public int CommitAllowingStateLoss()
        {
            return CommitInternal(true);
        }

        private int CommitInternal(bool allowStateLoss)
        {
            if (_committed)
            {
                throw new InvalidOperationException("commit already called");
            }

            _committed = true;
            return _manager.Enqueue(this, allowStateLoss);
        }

        /// <summary>
        /// The kinds of operation a transaction records.
        /// </summary>
        internal enum OperationKind
        {
            Add,
            Remove,
            Hide,
            Show,
        }

        /// <summary>
        /// One recorded operation.
        /// </summary>
        internal sealed class Operation
        {
            public Operation(OperationKind kind, Fragment fragment, int containerId, string tag)
            {
                Kind = kind;
                Fragment = fragment;
                ContainerId = containerId;
                Tag = tag;
            }

            public OperationKind Kind { get; }

            public Fragment Fragment { get; }

            public int ContainerId { get; }

            public string Tag { get; }
        }
    }
}
