// Stands in for the Support V4 FragmentManager and FragmentTransaction.
using System;
using System.Collections.Generic;

namespace Android.Support.V4.App
{
    /// <summary>
    /// Keeps the fragments added to one activity and finds them again by id or tag.
    /// </summary>
    public class FragmentManager : Java.Lang.Object
    {
        private readonly List<Fragment> _added = new List<Fragment>();
        private int _lastCommitId;

        /// <summary>
        /// Creates the manager of <paramref name="host"/>'s fragments.
        /// </summary>
        internal FragmentManager(FragmentActivity host)
        {
            Host = host;
        }

        /// <summary>
        /// The activity whose fragments this manager keeps.
        /// </summary>
        internal FragmentActivity Host { get; }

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
        /// Finds the most recently added fragment in the container with the given id, or null.
        /// </summary>
        public Fragment FindFragmentById(int id)
        {
            for (var i = _added.Count - 1; i >= 0; i--)
            {
                if (_added[i].ContainerId == id)
                {
                    return _added[i];
                }
            }

            return null;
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

            for (var i = _added.Count - 1; i >= 0; i--)
            {
                if (_added[i].Tag == tag)
                {
                    return _added[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Applies a committed transaction's operations in order and returns its commit id.
        /// </summary>
        internal int Execute(IEnumerable<FragmentTransaction.Operation> operations)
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

                        fragment.Tag = operation.Tag ?? fragment.Tag;
                        fragment.ContainerId = operation.ContainerId;
                        fragment.FragmentManager = this;
                        fragment.Activity = Host;
                        fragment.IsHidden = false;
                        fragment.IsAdded = true;
                        _added.Add(fragment);
                        fragment.OnAddedToManager();
                        break;

                    case FragmentTransaction.OperationKind.Remove:
                        _added.Remove(fragment);
                        fragment.IsAdded = false;
                        break;

                    case FragmentTransaction.OperationKind.Hide:
                        fragment.IsHidden = true;
                        break;

                    case FragmentTransaction.OperationKind.Show:
                        fragment.IsHidden = false;
                        break;
                }
            }

            return ++_lastCommitId;
        }
    }

    /// <summary>
    /// A set of fragment operations applied together on commit.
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
        /// The enter animation resource set for the operations (0 when none).
        /// </summary>
        internal int EnterAnimation { get; private set; }

        /// <summary>
        /// The exit animation resource set for the operations (0 when none).
        /// </summary>
        internal int ExitAnimation { get; private set; }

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
            EnterAnimation = enter;
            ExitAnimation = exit;
            return this;
        }

        /// <summary>
        /// Applies the operations and returns the commit id.
        /// </summary>
        public int Commit()
        {
            if (_committed)
            {
                throw new InvalidOperationException("commit already called");
            }

            _committed = true;
            return _manager.Execute(_operations);
        }

        /// <summary>
        /// Like <see cref="Commit"/>; the stand-in keeps no saved-state check to relax.
        /// </summary>
        public int CommitAllowingStateLoss()
        {
            return Commit();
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
