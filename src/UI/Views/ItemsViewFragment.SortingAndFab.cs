/*
 * Partial of the items fragment that loads folders, sorts the four list kinds and keeps the header
 * row and main floating button in step with the current selection. Each Apply*Sort method copies
 * the chosen option into its own current-option field, saves it under its own preferences key,
 * marks it in the shared sort adapter and hands a freshly ordered list to that kind's adapter.
 * UpdateSelectAllStatus and UpdateMainFloatingButtonActionState share
 * _currentFabMainResourceImage. Because of that, the image-change animation and the color animator
 * run only when the image actually changes. Both methods end by applying GetFabMainImageResource,
 * which picks the image from the view type and selection.
 */
using System.Collections.Generic;
using System.Linq;
using Android.Support.V4.View;
using Android.Views;
using Android.Widget;
using Put.Io.Client.Android.Code.Classes.Entities;
using Put.Io.Client.Android.Code.Classes.Utilities;
using Put.Io.Client.Android.Code.Classes.Utilities.Caches;
using Put.Io.Client.Android.Code.Classes.UI.Adapters;
using File = Put.Io.Client.Android.Code.Classes.Entities.File;

namespace Put.Io.Client.Android.Code.Classes.UI.Views
{
    public partial class ItemsViewFragment : ControlledViewFragment
    {
        /// <summary>
        /// Starts loading a directory's contents. The cache lookup only decides how the request is
        /// made.
        /// </summary>
        public void ShowFolder(Directory directory)
        {
            // A directory with no Id is looked up under key 0.
            var directoryIsCached = FileCache.GetInstance().Find(directory.Id ?? 0) != null;

            // The list is prepared and the loading state shown only when a cached entry exists.
            if (directoryIsCached)
            {
                PrepareForFileRetrieval(false);
                ShowLoading();
            }

            // The second argument is true only when no cache entry was found. The fragment update
            // timer is then reset after the request is issued.
            directory.GetFileList(_requestIdDirListRetrieval, !directoryIsCached);
            _mainActivity.ResetFragmentUpdateTimer();
        }

        /// <summary>
        /// Swaps the header row between the title and the select-all checkbox and updates the back
        /// button and main button to match how many items are selected.
        /// </summary>
        private void UpdateSelectAllStatus()
        {
            var lblLayoutParams = (LinearLayout.LayoutParams)_lblViewTitle.LayoutParameters;
            var chkLayoutParams = (LinearLayout.LayoutParams)_chkSelectAll.LayoutParameters;

            var itemsSelected = GetNumberOfItemsSelected();
            var anyItemSelected = itemsSelected > 0;

            // The layout weights swap so that exactly one of the two views takes the row's free
            // space. With nothing selected, the title gets weight 1 and the checkbox gets 0.
            lblLayoutParams.Weight = anyItemSelected ? 0 : 1;
            chkLayoutParams.Weight = anyItemSelected ? 1 : 0;

            // The changed parameters are assigned back so the views take the new weights.
            _lblViewTitle.LayoutParameters = lblLayoutParams;
            _chkSelectAll.LayoutParameters = chkLayoutParams;

            // The checkbox is checked whenever the selected count equals the total. With an empty
            // list, 0 equals 0, so it shows as checked.
            _chkSelectAll.Checked = itemsSelected == GetNumberOfItems();
            // The back button shows only in the file view, below the root directory, and while
            // nothing is selected.
            _imgBackButton.Visibility = _currentViewType == PutIoViewType.File && _currentDirectory.Id != _rootDirectory.Id && !anyItemSelected ? ViewStates.Visible : ViewStates.Gone;

            var newFabMainResourceImage = !anyItemSelected ? 2131231117 : 2131231147;

            // The animation runs only on a real image change, and the field is updated in the same
            // call. A repeated call with the same selection state therefore skips the animation.
            if (newFabMainResourceImage != _currentFabMainResourceImage)
            {
                _fabMain.SetImageResource(_currentFabMainResourceImage = newFabMainResourceImage);
                // Alpha and scale are set back to 1 first, so the shrink always starts from full
                // size.
                _fabMain.Alpha = 1;
                _fabMain.ScaleY = 1;
                _fabMain.ScaleX = 1;

                // Runs in two stages. The button shrinks to 20% at half opacity over 150 ms, then
                // the end action recolors it and grows it back to full size over 300 ms.
                ViewCompat.Animate(_fabMain)
                      .Alpha(0.5f)
                      .ScaleX(0.2f)
                      .ScaleY(0.2f)
                      .WithLayer()
                      .SetDuration(150)
                      .SetInterpolator(_overshootInterpolator)
                      .WithEndAction(new Java.Lang.Runnable(() => {
                          // The color animator runs forward when items become selected and in
                          // reverse when the selection is cleared.
                          _floatingButtonColorAnimator.SetDuration(250);

                          if (anyItemSelected)
                              _floatingButtonColorAnimator.Start();
                          else
                              _floatingButtonColorAnimator.Reverse();

                          VersionIndependantUtils.SetButtonTint(_fabMain, VersionIndependantUtils.GetColorStateList(Activity, anyItemSelected ? 2131099736 : 2131099804));

                          ViewCompat.Animate(_fabMain)
                                    .Alpha(1)
                                    .ScaleX(1)
                                    .ScaleY(1)
                                    .WithLayer()
                                    .SetDuration(300)
                                    .SetInterpolator(_overshootInterpolator)
                                    .Start();
                      }))
                      .Start();
            }

            // Whatever image the animation set, the final image comes from
            // GetFabMainImageResource, so it also depends on the view type.
            _fabMain.SetImageResource(GetFabMainImageResource());
        }

        /// <summary>
        /// Orders files by the option's identifier: 0 by date, 1 by size, 2 by name with
        /// AlphaNumericConverter, 3 by content type. The option is saved and selected before
        /// sorting, so an identifier outside 0 to 3 still updates the preference but leaves the
        /// adapter's list unchanged.
        /// </summary>
        private void ApplyFileSort(IEnumerable<File> filesToSort, SpinnerSortOptionItem sortOption)
        {
            try
            {
                // A clone is stored, so later changes to the spinner item do not alter the current
                // option. If the clone is not a SpinnerSortOptionItem, the field becomes null and
                // the save is skipped.
                _currentFileSortOption = sortOption.Clone() as SpinnerSortOptionItem;
                _currentFileSortOption?.SaveInPreferences("SelectedSortOption.FileSort");
                _sortOptionsAdapter.SelectItem(sortOption);
                var alphaNumericConverter = new AlphaNumericConverter();

                switch (sortOption.ItemIdentifier)
                {
                    case 0:
                        {
                            // Files without CreatedAt are sorted by UpdatedAt. If both are null
                            // the key is null, which the default comparer puts first when
                            // ascending. OrderBy is stable, so files with equal keys keep their
                            // input order.
                            _fileItemAdapter.SetFiles(
                                (sortOption.IsAscending ? filesToSort.OrderBy(i => i.CreatedAt ?? i.UpdatedAt) : filesToSort.OrderByDescending(i => i.CreatedAt ?? i.UpdatedAt)).ToList(),
                                false);

                            break;
                        }
                    case 1:
                        {
                            _fileItemAdapter.SetFiles(
                                (sortOption.IsAscending ? filesToSort.OrderBy(i => i.FileSize) : filesToSort.OrderByDescending(i => i.FileSize)).ToList(),
                                false);

                            break;
                        }
                    case 2:
                        {
                            _fileItemAdapter.SetFiles(
                                (sortOption.IsAscending ? filesToSort.OrderBy(i => i.FileName, alphaNumericConverter) : filesToSort.OrderByDescending(i => i.FileName, alphaNumericConverter)).ToList(),
                                false);

                            break;
                        }
                    case 3:
                        {
                            _fileItemAdapter.SetFiles(
                                (sortOption.IsAscending ? filesToSort.OrderBy(i => i.ContentType) : filesToSort.OrderByDescending(i => i.ContentType)).ToList(),
                                false);

                            break;
                        }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Same pattern as ApplyFileSort for transfers. The identifiers mean creation time, size,
        /// name and status, and the option is kept in its own field and preferences key.
        /// </summary>
        private void ApplyTransferSort(IEnumerable<Transfer> transfersToSort, SpinnerSortOptionItem sortOption)
        {
            try
            {
                _currentTransferSortOption = sortOption.Clone() as SpinnerSortOptionItem;
                _currentTransferSortOption?.SaveInPreferences("SelectedSortOption.TransferSort");
                _sortOptionsAdapter.SelectItem(sortOption);
                var alphaNumericConverter = new AlphaNumericConverter();

                switch (sortOption.ItemIdentifier)
                {
                    case 0:
                        {
                            _transferItemAdapter.SetTransfers(
                                  (sortOption.IsAscending ? transfersToSort.OrderBy(i => i.CreateDateTime) : transfersToSort.OrderByDescending(i => i.CreateDateTime)).ToList(),
                                  false);

                            break;
                        }
                    case 1:
                        {
                            _transferItemAdapter.SetTransfers(
                                  (sortOption.IsAscending ? transfersToSort.OrderBy(i => i.FileSize) : transfersToSort.OrderByDescending(i => i.FileSize)).ToList(),
                                  false);

                            break;
                        }
                    case 2:
                        {
                            _transferItemAdapter.SetTransfers(
                                  (sortOption.IsAscending ? transfersToSort.OrderBy(i => i.Name, alphaNumericConverter) : transfersToSort.OrderByDescending(i => i.Name, alphaNumericConverter)).ToList(),
                                  false);

                            break;
                        }
                    case 3:
                        {
                            _transferItemAdapter.SetTransfers(
                                  (sortOption.IsAscending ? transfersToSort.OrderBy(i => i.Status) : transfersToSort.OrderByDescending(i => i.Status)).ToList(),
                                  false);

                            break;
                        }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Same pattern for uploads. The identifiers mean start time, size, file name and status.
        /// </summary>
        private void ApplyUploadSort(IEnumerable<Upload> uploadsToSort, SpinnerSortOptionItem sortOption)
        {
            try
            {
                _currentUploadSortOption = sortOption.Clone() as SpinnerSortOptionItem;
                _currentUploadSortOption?.SaveInPreferences("SelectedSortOption.UploadSort");
                _sortOptionsAdapter.SelectItem(sortOption);
                var alphaNumericConverter = new AlphaNumericConverter();

                switch (sortOption.ItemIdentifier)
                {
                    case 0:
                        {
                            _uploadItemAdapter.SetUploads(
                                (sortOption.IsAscending ? uploadsToSort.OrderBy(i => i.StartedTime) : uploadsToSort.OrderByDescending(i => i.StartedTime)).ToList(),
                                false);

                            break;
                        }
                    case 1:
                        {
                            _uploadItemAdapter.SetUploads(
                                (sortOption.IsAscending ? uploadsToSort.OrderBy(i => i.FileSize) : uploadsToSort.OrderByDescending(i => i.FileSize)).ToList(),
                                false);

                            break;
                        }
                    case 2:
                        {
                            _uploadItemAdapter.SetUploads(
                                (sortOption.IsAscending ? uploadsToSort.OrderBy(i => i.FileName, alphaNumericConverter) : uploadsToSort.OrderByDescending(i => i.FileName, alphaNumericConverter)).ToList(),
                                false);

                            break;
                        }
                    case 3:
                        {
                            _uploadItemAdapter.SetUploads(
                                (sortOption.IsAscending ? uploadsToSort.OrderBy(i => i.Status) : uploadsToSort.OrderByDescending(i => i.Status)).ToList(),
                                false);

                            break;
                        }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Same pattern for the trash list. Identifier 0 sorts by deletion time rather than
        /// creation time, and the result goes to the trash adapter.
        /// </summary>
        private void ApplyTrashSort(IEnumerable<DeletedFile> trashToSort, SpinnerSortOptionItem sortOption)
        {
            try
            {
                _currentTrashSortOption = sortOption.Clone() as SpinnerSortOptionItem;
                _currentTrashSortOption?.SaveInPreferences("SelectedSortOption.TrashSort");
                _sortOptionsAdapter.SelectItem(sortOption);
                var alphaNumericConverter = new AlphaNumericConverter();

                switch (sortOption.ItemIdentifier)
                {
                    case 0:
                        {
                            _trashFileItemAdapter.SetFiles(
                                (sortOption.IsAscending ? trashToSort.OrderBy(i => i.DeletedAt) : trashToSort.OrderByDescending(i => i.DeletedAt)).ToList(),
                                false);

                            break;
                        }
                    case 1:
                        {
                            _trashFileItemAdapter.SetFiles(
                                (sortOption.IsAscending ? trashToSort.OrderBy(i => i.FileSize) : trashToSort.OrderByDescending(i => i.FileSize)).ToList(),
                                false);

                            break;
                        }
                    case 2:
                        {
                            _trashFileItemAdapter.SetFiles(
                                (sortOption.IsAscending ? trashToSort.OrderBy(i => i.FileName, alphaNumericConverter) : trashToSort.OrderByDescending(i => i.FileName, alphaNumericConverter)).ToList(),
                                false);

                            break;
                        }
                    case 3:
                        {
                            _trashFileItemAdapter.SetFiles(
                                (sortOption.IsAscending ? trashToSort.OrderBy(i => i.ContentType) : trashToSort.OrderByDescending(i => i.ContentType)).ToList(),
                                false);

                            break;
                        }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Stores the state in the button's Tag and animates the rotation to 0 degrees when the
        /// state is true or 135 degrees when it is false, over 600 ms.
        /// </summary>
        private void UpdateMainFloatingButtonActionState(bool currentState)
        {
            _fabMain.Tag = currentState;

            ViewCompat.Animate(_fabMain)
                .Rotation(currentState ? 0 : 135)
                .WithLayer()
                .SetDuration(600)
                .SetInterpolator(_overshootInterpolator)
                .Start();

            // The selected image is chosen only when the state is true and an item is selected.
            // Otherwise the plain image is used.
            var newFabMainResourceImage = currentState ? IsAnyItemSelected() ? 2131231147 : 2131231117 : 2131231117;

            if (newFabMainResourceImage != _currentFabMainResourceImage)
            {
                // When the image changes, the color animator plays forward toward the selected
                // image and in reverse away from it, without the shrink-and-grow step.
                _floatingButtonColorAnimator.SetDuration(300);

                if (newFabMainResourceImage == 2131231147)
                    _floatingButtonColorAnimator.Start();
                else
                    _floatingButtonColorAnimator.Reverse();

                _fabMain.SetImageResource(_currentFabMainResourceImage = newFabMainResourceImage);
            }

            _fabMain.SetImageResource(GetFabMainImageResource(currentState));
        }

        /// <summary>
        /// In the trash, transfers and downloads views the unselected image differs from the one
        /// used elsewhere. The selected image is used in every view, but only when an item is
        /// selected and the state is true.
        /// </summary>
        private int GetFabMainImageResource(bool currentState = true) => _currentViewType == PutIoViewType.Trash || _currentViewType == PutIoViewType.Transfers || _currentViewType == PutIoViewType.Downloads
                    ? IsAnyItemSelected() && currentState ? 2131231147 : 2131231146
                     : IsAnyItemSelected() && currentState ? 2131231147 : 2131231117;

        private void ToggleMainFloatingButtonActionState()
        {
            // A button whose Tag was never set is treated as state false. The stored value is
            // passed through unchanged.
            _fabMain.Tag ??= false;
            var currentState = (bool)_fabMain.Tag;

            UpdateMainFloatingButtonActionState(currentState);
        }

        /// <summary>
        /// Handles a completed torrent's file list on the UI thread. Nothing runs if Activity is
        /// null.
        /// </summary>
        private void OnCompletedTorrentFileListReceived(File sender, List<File> files)
                                    => Activity?.RunOnUiThread(() =>
                                    {
                                        // Returns early when the movies and TV shows category is
                                        // off or the media scan frequency is fully manual.
                                        if (!ApplicationSettings.GetInstance().EnableMoviesAndTvShowsCategory || ApplicationSettings.GetInstance().MediaScanFrequencyValue == (int)ApplicationSettings.MediaScanFrequency.CompletelyManual)
                                            return;

                                        // Directories start a media scan and videos request their
                                        // media details. Senders of any other type are ignored.
                                        if (sender is Directory directory)
                                            _mainActivity?.InitiateMediaScan(directory);
                                        else if (sender is Video videoObject)
                                            videoObject.GetMediaDetails(_requestIdTorrentCompleteFileDetails);
                                    });
    }
}
