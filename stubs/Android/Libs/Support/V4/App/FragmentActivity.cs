// Stands in for the Support V4 FragmentActivity.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Android.Support.V4.App
{
    /// <summary>
    /// An activity that hosts support fragments and routes their activity and permission
    /// results back to them.
    /// </summary>
    public class FragmentActivity : Activity
    {
        private readonly Dictionary<int, Fragment> _pendingFragmentRequests = new Dictionary<int, Fragment>();
        private FragmentManager _supportFragmentManager;
        private int _nextRequestIndex = 1;
        private bool _created;

        /// <summary>
        /// Creates the activity.
        /// </summary>
        public FragmentActivity()
        {
        }

        /// <summary>
        /// The manager of this activity's support fragments.
        /// </summary>
        public FragmentManager SupportFragmentManager => _supportFragmentManager ??= new FragmentManager(this);

        /// <summary>
        /// Creates the fragments' manager along with the activity.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SupportFragmentManager.DispatchCreate();
        }

        /// <summary>
        /// Runs the waiting fragment transactions and starts the fragments (making their views the first time).
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();
            var manager = SupportFragmentManager;
            if (!_created)
            {
                _created = true;
                manager.DispatchActivityCreated();
            }

            manager.NoteStateNotSaved();
            manager.ExecutePendingActions();
            manager.DispatchStart();
        }

        /// <summary>
        /// Pauses the fragments.
        /// </summary>
        protected override void OnPause()
        {
            base.OnPause();
            SupportFragmentManager.DispatchPause();
        }

        /// <summary>
        /// Stops the fragments.
        /// </summary>
        protected override void OnStop()
        {
            base.OnStop();
            SupportFragmentManager.DispatchStop();
        }

        /// <summary>
        /// Destroys the fragments.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            SupportFragmentManager.DispatchDestroy();
        }

        /// <summary>
        /// Saves the fragments' state.
        /// </summary>
        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            SupportFragmentManager.SaveAllState();
        }

        /// <summary>
        /// Resumes the fragments once the activity has resumed.
        /// </summary>
        internal override void PerformPostResume()
        {
            base.PerformPostResume();
            SupportFragmentManager.DispatchResume();
        }

        /// <summary>
        /// Hands a result meant for a fragment (its request code carries the fragment's request
        /// index in the upper 16 bits) to that fragment; other results go to the base.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            var requestIndex = (requestCode >> 16) & 0xffff;
            if (requestIndex != 0)
            {
                if (_pendingFragmentRequests.Remove(requestIndex, out var fragment))
                {
                    fragment.OnActivityResult(requestCode & 0xffff, (int)resultCode, data);
                }

                return;
            }

            base.OnActivityResult(requestCode, resultCode, data);
        }

        /// <summary>
        /// Hands a permission answer meant for a fragment to that fragment; other answers go to the base.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            var requestIndex = (requestCode >> 16) & 0xffff;
            if (requestIndex != 0)
            {
                if (_pendingFragmentRequests.Remove(requestIndex, out var fragment))
                {
                    fragment.OnRequestPermissionsResult(requestCode & 0xffff, permissions, grantResults);
                }

                return;
            }

            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        /// <summary>
        /// Starts an activity for <paramref name="fragment"/>, so that its result goes to the fragment.
        /// </summary>
        internal void StartActivityFromFragment(Fragment fragment, Intent intent, int requestCode)
        {
            if (requestCode == -1)
            {
                StartActivityForResult(intent, -1);
                return;
            }

            StartActivityForResult(intent, RegisterFragmentRequest(fragment, requestCode));
        }

        /// <summary>
        /// Asks for permissions for <paramref name="fragment"/>, so that the answer goes to the fragment.
        /// </summary>
        internal void RequestPermissionsFromFragment(Fragment fragment, string[] permissions, int requestCode)
        {
            if (requestCode == -1)
            {
                ActivityCompat.RequestPermissions(this, permissions, -1);
                return;
            }

            ActivityCompat.RequestPermissions(this, permissions, RegisterFragmentRequest(fragment, requestCode));
        }

        private int RegisterFragmentRequest(Fragment fragment, int requestCode)
        {
            if ((requestCode & unchecked((int)0xffff0000)) != 0)
            {
                throw new ArgumentException("Can only use lower 16 bits for requestCode");
            }

            var requestIndex = _nextRequestIndex;
            _nextRequestIndex = requestIndex == 0xffff ? 1 : requestIndex + 1;
            _pendingFragmentRequests[requestIndex] = fragment;
            return (requestIndex << 16) + requestCode;
        }
    }
}
