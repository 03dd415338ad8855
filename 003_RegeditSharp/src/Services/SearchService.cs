/*
 * Searches the registry for key names, value names or value data that match a FindQuery, going
 * forward or backward and stopping at the first hit, or walking everything and reporting each hit.
 * FindNextNode first tests the values of the selected key, resuming after the selected list item.
 * If that finds nothing, it builds a FindWaitForm from the selected key, a root flag and the
 * query, and either shows it as a dialog or runs it directly for benchmarks. The recursive walkers
 * list subkeys sorted by a date-aware comparer and apply the query's date range. They update one
 * shared SearchProgression, report it through a callback and check a cancellation token between
 * subkeys. FindValueOrData, CompareValue and FindCompare test single values and strings; the value
 * test may run on several tasks at once.
 */
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Microsoft.Win32.SafeHandles;
using RegeditSharp.Controls;
using RegeditSharp.Models;
using RegeditSharp.Utils;
using static RegeditSharp.Models.RegistryKeyEx;

namespace RegeditSharp.Services
{
    public class SearchService
    {
        /// <summary>
        /// Holds progress counters shared by one whole recursive walk. Max grows each time a
        /// level's subkey list is built, so Value over Max is only an estimate until the walk ends.
        /// Path holds the last key visited.
        /// </summary>
        internal class SearchProgression
        {
            public long Value { get; set; }
            public long Max { get; set; }
            public string Path { get; set; }
        }

        static MyStringRegistryComparer _MyStringRegistryComparer = new MyStringRegistryComparer(false);
        static MyStringRegistryComparer _MyStringRegistryComparerReverse = new MyStringRegistryComparer(true);
        /// <summary>
        /// Value comparers used by FindValueOrData and FindValueOrDataNoStop; the reverse one is
        /// chosen when the query's IsPreviousSearch is set.
        /// </summary>
        static MyValueNameKindLengthComparer _MyValueNameKindLengthComparer = new MyValueNameKindLengthComparer(false);
        static MyValueNameKindLengthComparer _MyValueNameKindLengthComparerReverse = new MyValueNameKindLengthComparer(true);
        /// <summary>
        /// Key comparers: SearchRecursive and SearchRecursiveNoStop sort subkeys with the forward
        /// one, and SearchRecursivePrevious sorts with the reverse one.
        /// </summary>
        static MyKeyNameDateComparer _MyKeyNameDateComparer = new MyKeyNameDateComparer(false);
        static MyKeyNameDateComparer _MyKeyNameDateComparerReverse = new MyKeyNameDateComparer(true);

        /// <summary>
        /// Returns the first hit after the current selection, or null when nothing is found. A hit
        /// among the selected key's own values is returned at once with IsFoundInCurrentValues set;
        /// any other result comes from the FindWaitForm.
        /// </summary>
        public static FindResult FindNextNode(RegistryEditorForm pRegistryForm, FindQuery pFindQuery)
        {
            FindResult vRet = null;

            // This toggles IsPreviousSearch rather than setting it, so the direction depends on
            // the value the query already held before the call.
            if (pFindQuery.HasOneFlag(FIND_OPTIONS.FIND_BACKWARD))
            {
                pFindQuery.IsPreviousSearch = !pFindQuery.IsPreviousSearch;
            }

            // vReg is null when the selected node is the local computer root or any network
            // computer root. Otherwise the node's Tag is wrapped as a registry handle with
            // ownsHandle false, so disposing the wrapper does not close the handle the tree node
            // still uses.
            RegistryKeyEx vReg = pFindQuery.SelectedNode?.Tag == pRegistryForm?._RootNodeComputer?.Tag || (pRegistryForm != null && pRegistryForm!._RootNetworkNodeComputers.Any(a => a.Value.Tag == pFindQuery.SelectedNode?.Tag)) ? null : RegistryKeyEx.FromHandle(new SafeRegistryHandle(pFindQuery.SelectedNode.Tag, false));
            bool bIsRoot = vReg == null;

            // The selected key's values are tested only when value or data search is requested and
            // the key's last write time falls inside the query's date range.
            if (vReg != null && pFindQuery.HasOneFlag(FIND_OPTIONS.FIND_VALUES | FIND_OPTIONS.FIND_DATA) && IsDateBetweenRange(vReg.GetLastWriteTime(), pFindQuery))
            {
                // FindValueOrData drops entries up to and including this index. A forward value of
                // -1 therefore starts at the first value. A backward value of Count - 1 drops the
                // first Count entries of the reversed array; for example, Count 5 gives 4, which
                // skips five entries.
                int indexSelected = pFindQuery.IsPreviousSearch ? pRegistryForm.ctlListViewValues.Items.Count - 1 : -1;
                if (pRegistryForm.ctlListViewValues.SelectedItems.Count > 0)
                {
                    if (pFindQuery.IsPreviousSearch)
                    {
                        // Mirrors the selected row into the reversed order, assuming the list
                        // shows values in the forward comparer's order. With 5 items and row 1
                        // selected this gives 5 - 1 - 1 = 3, which is row 1's position once the
                        // order is reversed, so the search resumes above it.
                        indexSelected = pRegistryForm.ctlListViewValues.Items.Count - pRegistryForm.ctlListViewValues.SelectedIndices[0] - 1;
                    }
                    else
                    {
                        indexSelected = pRegistryForm.ctlListViewValues.SelectedIndices[0];
                    }
                }
                // A default token is passed, so this part of the search cannot be cancelled.
                vRet = FindValueOrData(vReg, pFindQuery.FullPath, pFindQuery, indexSelected, default(CancellationToken));
                if (vRet != null)
                {
                    vRet.IsFoundInCurrentValues = true;
                    return vRet;
                }
            }

            using FindWaitForm ctlFindWaitForm = new FindWaitForm(vReg, bIsRoot, pFindQuery);
            // For benchmarks the search runs without showing the dialog, and its result is taken
            // directly.
            if (!pFindQuery.IsForBenchamrk)
            {
                ctlFindWaitForm.ShowDialog(pRegistryForm);
                vRet = ctlFindWaitForm.FindResult;
            }
            else
            {
                vRet = ctlFindWaitForm.StartSearchForBenchmark();
            }
            return vRet;
        }

        /// <summary>
        /// A missing date always passes. Both bounds are inclusive and each applies only when set:
        /// with MinDate Jan 1 and no MaxDate, Jan 1 passes and Dec 31 of the previous year fails.
        /// </summary>
        static bool IsDateBetweenRange(DateTime? date, FindQuery pFindQuery)
        {
            if (!date.HasValue) return true;

            if (pFindQuery.MinDate.HasValue && !(date >= pFindQuery.MinDate))
            {
                return false;
            }

            if (pFindQuery.MaxDate.HasValue)
            {
                return date <= pFindQuery.MaxDate;
            }

            return true;
        }

        /// <summary>
        /// Depth-first forward walk. For each subkey in sorted order it tests the name, then that
        /// subkey's values, then its children, and returns the first hit. The values of vReg itself
        /// are not tested here; FindNextNode tests the starting key before this walk. It returns
        /// null when nothing matches or when cancelled. indexSkip drops entries up to and including
        /// that position: indexSkip 2 on six subkeys visits positions 3 to 5.
        /// </summary>
        static internal FindResult SearchRecursive(SearchProgression pSearchProgression, bool pbIsFromRootSearch, bool pbIsFirstCall, RegistryKeyEx vReg, DateTime? pdtRegLastWrite, KeyNameDate[] pAllSubkeys, int indexSkip, string sFullPath, FindQuery pFindQuery, CancellationToken cts, Action<SearchProgression> callback = null)
        {
            FindResult vRet = null;

            // Performance-data keys are never walked.
            if (vReg?.IsPerformanceData == true)
            {
                return vRet;
            }

            KeyNameDate[] vAllsSubKeyPlusDate = null;
            var vMySortDate = _MyKeyNameDateComparer;
            if (pbIsFromRootSearch)
            {
                // In root mode the list is the root hives of pFindQuery.ComputerName, taken in the
                // order returned, without sorting.
                vAllsSubKeyPlusDate = RegistryItemKey.CST_ListRootRegistriesWithDates(pFindQuery.ComputerName);
                if (indexSkip != -1)
                {
                    vAllsSubKeyPlusDate = vAllsSubKeyPlusDate.AsSpan(indexSkip + 1).ToArray();
                }
            }
            else
            {
                if (pAllSubkeys != null)
                {
                    // A supplied list is used as given, without sorting, so the caller must pass
                    // it in the order the walk should follow.
                    vAllsSubKeyPlusDate = indexSkip != -1 ? pAllSubkeys.AsSpan(indexSkip + 1).ToArray() : pAllSubkeys;
                }
                else
                {
                    // Sorting fixes the visiting order, and the indexSkip offset counts positions
                    // in that sorted order.
                    vAllsSubKeyPlusDate = vReg.GetSubKeyNamesPlusDate();
                    Array.Sort(vAllsSubKeyPlusDate, vMySortDate);
                    vAllsSubKeyPlusDate = indexSkip != -1 ? vAllsSubKeyPlusDate.AsSpan(indexSkip + 1).ToArray() : vAllsSubKeyPlusDate;
                }
            }
            pSearchProgression.Path = sFullPath;
            // Max is raised by this level's subkey count before any of them is visited.
            pSearchProgression.Max += vAllsSubKeyPlusDate != null ? vAllsSubKeyPlusDate.Length : 0;
            if (callback != null)
            {
                callback(pSearchProgression);
            }
            if (vAllsSubKeyPlusDate != null)
            {
                foreach (var oSubKey in vAllsSubKeyPlusDate)
                {
                    if (cts.IsCancellationRequested)
                    {
                        return vRet;
                    }
                    // Root entries are already complete paths, so only deeper levels are joined
                    // with a backslash.
                    string pSubKeyFullPath = pbIsFromRootSearch ? oSubKey.KeyName : sFullPath + "\\" + oSubKey.KeyName;
                    pSearchProgression.Path = pSubKeyFullPath;
                    pSearchProgression.Value++;
                    if (callback != null)
                    {
                        callback(pSearchProgression);
                    }
                    // The date range uses the subkey's own last write date. A subkey outside the
                    // range has neither its name nor its values tested, but its children are still
                    // walked and each is checked against its own date.
                    bool isInSubkeyLimitDates = IsDateBetweenRange(oSubKey.Date, pFindQuery);
                    if (isInSubkeyLimitDates && pFindQuery.HasOneFlag(FIND_OPTIONS.FIND_KEYS) && FindCompare(pFindQuery, oSubKey.KeyName))
                    {
                        vRet = new FindResult(pSubKeyFullPath, null, FIND_OPTIONS.FIND_KEYS, oSubKey.Date);
                        return vRet;
                    }
                    RegistryKeyEx vReg2 = null;
                    try
                    {
                        if (!pbIsFromRootSearch)
                        {
                            // Any failure while opening or reading a subkey lands in the empty
                            // catch, so that subkey is skipped and the walk goes on.
                            vReg2 = vReg?.OpenSubKey(oSubKey.KeyName);
                        }
                        else
                        {
                            vReg2 = RegistryItemKey.GetRegistryKey(oSubKey.KeyName);
                        }

                        if (vReg2?.IsPerformanceData == true)
                        {
                            // This continue still runs the finally block, so the performance-data
                            // key is disposed before the next subkey.
                            continue;
                        }

                        if (isInSubkeyLimitDates && vReg2 != null && pFindQuery.HasOneFlag(FIND_OPTIONS.FIND_VALUES | FIND_OPTIONS.FIND_DATA))
                        {
                            vRet = FindValueOrData(vReg2, pSubKeyFullPath, pFindQuery, -1, cts);
                            if (vRet != null)
                            {
                                return vRet;
                            }
                        }
                        if (vReg2?.SubKeyCount > 0)
                        {
                            //retry children
                            vRet = SearchRecursive(pSearchProgression, false, false, vReg2, oSubKey.Date, null, -1, pSubKeyFullPath, pFindQuery, cts, callback);
                            if (vRet != null)
                            {
                                return vRet;
                            }
                        }
                    }
                    catch (Exception e)
                    { }
                    finally
                    {
                        // Each opened subkey is disposed once its branch is finished, whether the
                        // branch found a hit, found nothing or threw.
                        vReg2?.Dispose();
                    }
                }
            }

            return vRet;
        }

        /// <summary>
        /// Exact mirror of SearchRecursive's forward order. Subkeys are visited in reverse order,
        /// and for each one its children come first, then its values, then its name. After all
        /// subkeys the key's own values are tested, using pdtRegLastWrite for the date range. When
        /// pbIsFirstCall is true and the search is not from the root, no list is built, so the call
        /// only reports progress and returns null.
        /// </summary>
        static internal FindResult SearchRecursivePrevious(SearchProgression pSearchProgression, bool pbIsFromRootSearch, bool pbIsFirstCall, RegistryKeyEx vReg, DateTime? pdtRegLastWrite, KeyNameDate[] pAllSubkeys, int indexSkip, string sFullPath, FindQuery pFindQuery, CancellationToken cts, Action<SearchProgression> callback = null)
        {
            FindResult vRet = null;

            // Performance-data keys are never walked, as in the forward search.
            if (vReg?.IsPerformanceData == true)
            {
                return vRet;
            }

            KeyNameDate[] vAllsSubKeyPlusDate = null;
            var vMySortDate = _MyKeyNameDateComparerReverse;
            if (pbIsFromRootSearch)
            {
                vAllsSubKeyPlusDate = RegistryItemKey.CST_ListRootRegistriesWithDates(pFindQuery.ComputerName);
                // The root list is reversed before the skip is applied, so indexSkip counts from
                // the last hive.
                Array.Reverse(vAllsSubKeyPlusDate);
                if (indexSkip != -1)
                {
                    vAllsSubKeyPlusDate = vAllsSubKeyPlusDate.AsSpan(indexSkip + 1).ToArray();
                }
            }
            else if (!pbIsFirstCall)
            {
                if (pAllSubkeys != null)
                {
                    vAllsSubKeyPlusDate = indexSkip != -1 ? pAllSubkeys.AsSpan(indexSkip + 1).ToArray() : pAllSubkeys;
                }
                else
                {
                    vAllsSubKeyPlusDate = vReg.GetSubKeyNamesPlusDate();
                    // Sorted with the reverse comparer, so siblings come in the opposite order to
                    // the forward walk.
                    Array.Sort(vAllsSubKeyPlusDate, vMySortDate);
                    vAllsSubKeyPlusDate = indexSkip != -1 ? vAllsSubKeyPlusDate.AsSpan(indexSkip + 1).ToArray() : vAllsSubKeyPlusDate;
                }
            }
            pSearchProgression.Path = sFullPath;
            pSearchProgression.Max += vAllsSubKeyPlusDate != null ? vAllsSubKeyPlusDate.Length : 0;
            if (callback != null)
            {
                callback(pSearchProgression);
            }
            if (vAllsSubKeyPlusDate != null)
            {

                foreach (var oSubKey in vAllsSubKeyPlusDate)
                {
                    if (cts.IsCancellationRequested)
                    {
                        return vRet;
                    }
                    bool isInSubkeyLimitDates = IsDateBetweenRange(oSubKey.Date, pFindQuery);
                    string pSubKeyFullPath = pbIsFromRootSearch ? oSubKey.KeyName : sFullPath + "\\" + oSubKey.KeyName;
                    pSearchProgression.Path = pSubKeyFullPath;
                    pSearchProgression.Value++;
                    if (callback != null)
                    {
                        callback(pSearchProgression);
                    }
                    RegistryKeyEx vReg2 = null;
                    try
                    {
                        if (!pbIsFromRootSearch)
                        {
                            vReg2 = vReg?.OpenSubKey(oSubKey.KeyName);
                        }
                        else
                        {
                            vReg2 = RegistryItemKey.GetRegistryKey(oSubKey.KeyName);
                        }

                        // Performance-data keys are not walked, as in the forward search; the name
                        // is still tested below.
                        if (vReg2?.IsPerformanceData == true)
                        {
                            vReg2.Dispose();
                            vReg2 = null;
                        }
                        //retry children
                        if (vReg2?.SubKeyCount > 0)
                        {
                            vRet = SearchRecursivePrevious(pSearchProgression, false, false, vReg2, oSubKey.Date, null, -1, pSubKeyFullPath, pFindQuery, cts, callback);
                            if (vRet != null)
                            {
                                return vRet;
                            }
                        }
                        // When the subkey has children, the recursive call has already tested
                        // these values at its own end, so a hit here can only come from a subkey
                        // without children.
                        if (isInSubkeyLimitDates && vReg2 != null && pFindQuery.HasOneFlag(FIND_OPTIONS.FIND_VALUES | FIND_OPTIONS.FIND_DATA))
                        {
                            vRet = FindValueOrData(vReg2, pSubKeyFullPath, pFindQuery, -1, cts);
                            if (vRet != null)
                            {
                                return vRet;
                            }
                        }
                    }
                    catch (Exception e)
                    { }
                    finally
                    {
                        vReg2?.Dispose();
                    }
                    // The name is tested last, after the subkey's children and values, which
                    // reverses the forward order of name first.
                    if (isInSubkeyLimitDates && pFindQuery.HasOneFlag(FIND_OPTIONS.FIND_KEYS) && FindCompare(pFindQuery, oSubKey.KeyName))
                    {
                        vRet = new FindResult(pSubKeyFullPath, null, FIND_OPTIONS.FIND_KEYS, oSubKey.Date);
                        return vRet;
                    }
                }
                // The key's own values come after all of its subkeys, because in forward order
                // they would come before them.
                if (IsDateBetweenRange(pdtRegLastWrite, pFindQuery))
                {
                    if (vReg != null)
                    {
                        if (pFindQuery.HasOneFlag(FIND_OPTIONS.FIND_VALUES | FIND_OPTIONS.FIND_DATA))
                        {
                            vRet = FindValueOrData(vReg, sFullPath, pFindQuery, -1, cts);
                            if (vRet != null)
                            {
                                return vRet;
                            }
                        }
                    }
                }
            }

            return vRet;
        }

        /// <summary>
        /// Runs the same traversal as SearchRecursive but never stops at a hit: each key, value or
        /// data match is passed to callbackResult, and the walk continues until it ends or is
        /// cancelled. Value and data hits are reported from Parallel.ForEach worker threads, so
        /// callbackResult must tolerate concurrent calls.
        /// </summary>
        static internal void SearchRecursiveNoStop(SearchProgression pSearchProgression, bool pbIsFromRootSearch, bool pbIsFirstCall, RegistryKeyEx vReg, DateTime? pdtRegLastWrite, KeyNameDate[] pAllSubkeys, int indexSkip, string sFullPath, FindQuery pFindQuery, CancellationToken cts, Action<SearchProgression> callback = null, Action<FindResult> callbackResult = null)
        {
            if (vReg?.IsPerformanceData == true)
            {
                return;
            }

            KeyNameDate[] vAllsSubKeyPlusDate = null;
            var vMySortDate = _MyKeyNameDateComparer;
            if (pbIsFromRootSearch)
            {
                vAllsSubKeyPlusDate = RegistryItemKey.CST_ListRootRegistriesWithDates(pFindQuery.ComputerName);
                if (indexSkip != -1)
                {
                    vAllsSubKeyPlusDate = vAllsSubKeyPlusDate.AsSpan(indexSkip + 1).ToArray();
                }
            }
            else
            {
                if (pAllSubkeys != null)
                {
                    vAllsSubKeyPlusDate = indexSkip != -1 ? pAllSubkeys.AsSpan(indexSkip + 1).ToArray() : pAllSubkeys;
                }
                else
                {
                    vAllsSubKeyPlusDate = vReg.GetSubKeyNamesPlusDate();
                    Array.Sort(vAllsSubKeyPlusDate, vMySortDate);
                    vAllsSubKeyPlusDate = indexSkip != -1 ? vAllsSubKeyPlusDate.AsSpan(indexSkip + 1).ToArray() : vAllsSubKeyPlusDate;
                }
            }
            pSearchProgression.Path = sFullPath;
            pSearchProgression.Max += vAllsSubKeyPlusDate != null ? vAllsSubKeyPlusDate.Length : 0;
            if (callback != null)
            {
                callback(pSearchProgression);
            }
            if (vAllsSubKeyPlusDate != null)
            {
                foreach (var oSubKey in vAllsSubKeyPlusDate)
                {
                    if (cts.IsCancellationRequested)
                    {
                        return;
                    }
                    string pSubKeyFullPath = pbIsFromRootSearch ? oSubKey.KeyName : sFullPath + "\\" + oSubKey.KeyName;
                    pSearchProgression.Path = pSubKeyFullPath;
                    pSearchProgression.Value++;
                    if (callback != null)
                    {
                        callback(pSearchProgression);
                    }
                    bool isInSubkeyLimitDates = IsDateBetweenRange(oSubKey.Date, pFindQuery);
                    if (isInSubkeyLimitDates && pFindQuery.HasOneFlag(FIND_OPTIONS.FIND_KEYS) && FindCompare(pFindQuery, oSubKey.KeyName))
                    {
                        // With no callbackResult, key-name matches are simply not reported.
                        if (callbackResult != null)
                        {
                            callbackResult(new FindResult(pSubKeyFullPath, null, FIND_OPTIONS.FIND_KEYS, oSubKey.Date));
                        }
                    }
                    RegistryKeyEx vReg2 = null;
                    try
                    {
                        if (!pbIsFromRootSearch)
                        {
                            vReg2 = vReg?.OpenSubKey(oSubKey.KeyName);
                        }
                        else
                        {
                            vReg2 = RegistryItemKey.GetRegistryKey(oSubKey.KeyName);
                        }

                        if (vReg2?.IsPerformanceData == true)
                        {
                            continue;
                        }

                        if (isInSubkeyLimitDates && vReg2 != null && pFindQuery.HasOneFlag(FIND_OPTIONS.FIND_VALUES | FIND_OPTIONS.FIND_DATA))
                        {
                            // Hits are reported inside FindValueOrDataNoStop, so nothing is
                            // returned here and the walk goes on into the children.
                            FindValueOrDataNoStop(vReg2, pSubKeyFullPath, pFindQuery, callbackResult, cts);
                        }
                        if (vReg2?.SubKeyCount > 0)
                        {
                            //retry children
                            SearchRecursiveNoStop(pSearchProgression, false, false, vReg2, oSubKey.Date, null, -1, pSubKeyFullPath, pFindQuery, cts, callback, callbackResult);

                        }
                    }
                    catch (Exception e)
                    { }
                    finally
                    {
                        vReg2?.Dispose();
                    }
                }
            }

            return;
        }

        /// <summary>
        /// Returns the first matching value of vReg in sorted order, skipping entries up to and
        /// including iIndexSelected, or null when nothing matches or the token is cancelled. When
        /// no value has an empty name, an entry with an empty name and zero length is inserted.
        /// That entry can never match, because an empty name fails FindCompare and zero length
        /// skips the data test, so it only takes a slot in the sorted order that iIndexSelected
        /// counts.
        /// </summary>
        static FindResult FindValueOrData(RegistryKeyEx vReg, string psKeyFullPath, FindQuery pFindQuery, int iIndexSelected, CancellationToken cts)
        {
            FindResult vRet = null;
            var vMyValueNameKindLengthComparer = pFindQuery.IsPreviousSearch ? _MyValueNameKindLengthComparerReverse : _MyValueNameKindLengthComparer;

            ValueNameKindLength[] vAllstart = vReg.GetValueNamesKindLength();
            ValueNameKindLength[] vAllValues = vAllstart;
            if (!vAllstart.Any(a => a.Name == string.Empty))
            {
                vAllValues = new ValueNameKindLength[vAllstart.Length + 1];
                Array.Copy(vAllstart, 0, vAllValues, 1, vAllstart.Length);
                vAllValues[0] = new ValueNameKindLength(string.Empty, 1, 0);
            }
            Array.Sort(vAllValues, vMyValueNameKindLengthComparer);
            if (iIndexSelected > -1)
            {
                vAllValues = vAllValues.AsSpan(iIndexSelected + 1).ToArray();
            }

            // Zero or one remaining values are tested inline, without starting tasks.
            if (vAllValues.Length < 2)
            {
                foreach (var oOneValueNKL in vAllValues)
                {
                    if (cts.IsCancellationRequested)
                    {
                        return vRet;
                    }
                    vRet = CompareValue(vReg, oOneValueNKL, pFindQuery, psKeyFullPath);
                    if (vRet != null)
                    {
                        return vRet;
                    }
                }
            }
            else
            {
                // Starts one task per value, in index order, and keeps at most about one task per
                // processor running; once the pool is full it waits for any task to finish.
                int iCpuNumber = Environment.ProcessorCount;
                ListConcurrent<Task> vQueue = new ListConcurrent<Task>(iCpuNumber);
                int resIndice = int.MaxValue;
                object lockObj = new object();
                for (int index = 0; index < vAllValues.Length; index++)
                {
                    if (cts.IsCancellationRequested)
                    {
                        break;
                    }

                    // The loop variable is copied because a lambda captures the for-loop variable
                    // itself, which would have moved on by the time the task runs.
                    int cpt = index;

                    if (cpt < vAllValues.Length)
                    {
                        if (vQueue.Count >= iCpuNumber)
                        {
                            Task.WaitAny(vQueue.ToArray());
                        }
                        // Once a hit has been recorded, no more tasks start. The tasks still
                        // running are awaited, because one with a lower index may also match.
                        if (vRet == null)
                        {
                            Task vTask = Task.Run(() =>
                            {
                                int vLocalIndex = cpt;

                                FindResult vRes = CompareValue(vReg, vAllValues[cpt], pFindQuery, psKeyFullPath);
                                if (vRes != null)
                                {
                                    lock (lockObj)
                                    {
                                        // Under the lock only the lowest matching index is kept.
                                        // Tasks start in index order, and every started task is
                                        // awaited, so the result is the same value the sequential
                                        // loop would return. For example, if tasks 4 and 2 both
                                        // match, 2 wins whatever order they finish in.
                                        if (vLocalIndex < resIndice)
                                        {
                                            resIndice = vLocalIndex;
                                            vRet = vRes;
                                        }
                                    }
                                }
                            });
                            vQueue.Add(vTask);
                            // A finished task removes itself from the pool, which frees a slot for
                            // the throttle check above.
                            vTask.ContinueWith(a => { vQueue.Remove(vTask); });
                        }
                        else
                        {
                            Task.WaitAll(vQueue.ToArray());
                            break;
                        }
                    }
                }
                Task.WaitAll(vQueue.ToArray());
            }

            // On cancellation null is returned even if a hit was already recorded.
            if (cts.IsCancellationRequested)
            {
                return null;
            }

            return vRet;
        }

        /// <summary>
        /// Tests every value of vReg in parallel and passes each hit to callbackResult. The order
        /// of the reports is not fixed. Unlike FindValueOrData, no empty-name entry is added and
        /// nothing is skipped. vAllValues is the same array as vAllstart, so the sort reorders that
        /// array in place.
        /// </summary>
        static void FindValueOrDataNoStop(RegistryKeyEx vReg, string psKeyFullPath, FindQuery pFindQuery, Action<FindResult> callbackResult = null, CancellationToken cts = new CancellationToken())
        {
            var vMyValueNameKindLengthComparer = pFindQuery.IsPreviousSearch ? _MyValueNameKindLengthComparerReverse : _MyValueNameKindLengthComparer;

            var vAllstart = vReg.GetValueNamesKindLength();
            var vAllValues = vAllstart;
            Array.Sort(vAllValues, vMyValueNameKindLengthComparer);

            Parallel.ForEach(vAllValues, (vValueNameKindLength, loopState) =>
            {
                if (cts.IsCancellationRequested)
                {
                    // Stop asks the loop to schedule no more items; items already running still
                    // complete.
                    loopState.Stop();
                    return;
                }
                FindResult vRes = CompareValue(vReg, vValueNameKindLength, pFindQuery, psKeyFullPath);
                if (vRes != null)
                {
                    callbackResult(vRes);
                }
            });

            return;
        }

        /// <summary>
        /// Returns a result for one value, or null. The name is tested first and reported as
        /// FIND_VALUES, so a value whose name and data both match is reported only as a name hit.
        /// The data test runs only for kinds allowed by the type filter and only when the data is
        /// not empty. A string-type value of two bytes or fewer, which is at most one UTF-16 unit,
        /// is skipped.
        /// </summary>
        static FindResult CompareValue(RegistryKeyEx pReg, ValueNameKindLength pOneValueNKL, FindQuery pFindQuery, string psKeyFullPath)
        {
            FindResult vRet = null;
            if (pFindQuery.HasOneFlag(FIND_OPTIONS.FIND_VALUES) && FindCompare(pFindQuery, pOneValueNKL.Name))
            {
                return new FindResult(psKeyFullPath, pOneValueNKL.Name, FIND_OPTIONS.FIND_VALUES, pReg?.GetLastWriteTime());
            }
            if (pFindQuery.HasOneFlag(FIND_OPTIONS.FIND_DATA))
            {
                bool bFindCompare = false;
                RegistryValueKindEx registryValueKindEx = pOneValueNKL.Kind;
                if (!IsTypeInFilter(pFindQuery, registryValueKindEx))
                    return vRet;
                if (pOneValueNKL.Length == 0)
                    return vRet;

                if (pOneValueNKL.Length <= 2)
                {
                    if (registryValueKindEx == RegistryValueKindEx.String || registryValueKindEx == RegistryValueKindEx.ExpandString || registryValueKindEx == RegistryValueKindEx.MultiString)
                        return vRet;
                }
                object oValue = pReg.GetValue(string.IsNullOrEmpty(pOneValueNKL.Name) ? string.Empty : pOneValueNKL.Name, null, Microsoft.Win32.RegistryValueOptions.None, false);
                // Data is compared in its display form, so numbers and binary data match by the
                // text shown for them and not by their raw bytes.
                string oRes = RegistryItemKey.GetRegValueForShow(registryValueKindEx, oValue, false);

                bFindCompare = FindCompare(pFindQuery, oRes);

                if (bFindCompare)
                {
                    return new FindResult(psKeyFullPath, pOneValueNKL.Name, FIND_OPTIONS.FIND_DATA, pReg?.GetLastWriteTime());
                }
            }
            return vRet;
        }

        /// <summary>
        /// Maps a value kind to its type flag in the query. None is accepted only when FindTypes is
        /// exactly REG_NONE, not when REG_NONE is merely one of several flags. Any kind without a
        /// case here returns false, so its data is never searched.
        /// </summary>
        static bool IsTypeInFilter(FindQuery pFindQuery2, RegistryValueKindEx kind)
        {
            bool bRet = false;
            switch (kind)
            {
                case RegistryValueKindEx.String:
                    bRet = pFindQuery2.HasOneTypeFlag(FIND_TYPES.REG_SZ);
                    break;
                case RegistryValueKindEx.MultiString:
                    bRet = pFindQuery2.HasOneTypeFlag(FIND_TYPES.REG_MULTI_SZ);
                    break;
                case RegistryValueKindEx.ExpandString:
                    bRet = pFindQuery2.HasOneTypeFlag(FIND_TYPES.REG_EXPAND_SZ);
                    break;
                case RegistryValueKindEx.DWord:
                    bRet = pFindQuery2.HasOneTypeFlag(FIND_TYPES.REG_DWORD);
                    break;
                case RegistryValueKindEx.DWordBigEndian:
                    bRet = pFindQuery2.HasOneTypeFlag(FIND_TYPES.REG_DWORD_BIG_ENDIAN);
                    break;
                case RegistryValueKindEx.QWord:
                    bRet = pFindQuery2.HasOneTypeFlag(FIND_TYPES.REG_QWORD);
                    break;
                case RegistryValueKindEx.Binary:
                    bRet = pFindQuery2.HasOneTypeFlag(FIND_TYPES.REG_BINARY);
                    break;
                case RegistryValueKindEx.Link:
                    bRet = pFindQuery2.HasOneTypeFlag(FIND_TYPES.REG_LINK);
                    break;
                case RegistryValueKindEx.ResourceList:
                    bRet = pFindQuery2.HasOneTypeFlag(FIND_TYPES.REG_RESOURCE_LIST);
                    break;
                case RegistryValueKindEx.FullResourceDescriptor:
                    bRet = pFindQuery2.HasOneTypeFlag(FIND_TYPES.REG_FULL_RESOURCE_DESCRIPTOR);
                    break;
                case RegistryValueKindEx.ResourceRequirementsList:
                    bRet = pFindQuery2.HasOneTypeFlag(FIND_TYPES.REG_RESOURCE_REQUIREMENTS_LIST);
                    break;
                case RegistryValueKindEx.None:
                    bRet = pFindQuery2.FindTypes == FIND_TYPES.REG_NONE;
                    break;
            }
            return bRet;
        }

        /// <summary>
        /// Empty or null text never matches. The regex option takes precedence over the
        /// complete-word option. A complete-word search compares the whole text for equality, not
        /// word boundaries. The default search is a substring test. For example, with Search "run"
        /// and no case-sensitive flag, "RunOnce" matches as a substring but fails a complete-word
        /// search, and "RUN" passes both.
        /// </summary>
        static bool FindCompare(FindQuery pFindQuery, string pString)
        {
            if (string.IsNullOrEmpty(pString))
                return false;

            var bCaseSensitive = pFindQuery.HasOneFlag(FIND_OPTIONS.FIND_CASE_SENSITIVE);
            var comparison = bCaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;

            if (pFindQuery.HasOneFlag(FIND_OPTIONS.FIND_REGEX))
            {
                // Singleline makes '.' also match newline characters in the text, and the case
                // option is mapped to IgnoreCase.
                return Regex.IsMatch(pString, pFindQuery.Search, RegexOptions.Compiled | RegexOptions.Singleline | (bCaseSensitive ? RegexOptions.None : RegexOptions.IgnoreCase));
            }
            if (pFindQuery.HasOneFlag(FIND_OPTIONS.FIND_ONLY_COMPLETE_WORD))
            {
                return string.Compare(pFindQuery.Search, pString, comparison) == 0;
            }
            return pString?.Contains(pFindQuery.Search, comparison) == true;
        }
    }
}
