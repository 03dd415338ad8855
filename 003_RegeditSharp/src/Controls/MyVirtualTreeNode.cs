/*
 * Wraps one native tree-view item handle so that code can work with it as a node, paired with a
 * MyVirtualTreeView that is passed into every call. The node keeps only the handle, a Tag
 * mirroring the item's lParam and, before insertion, a text; everything else is read from or
 * written to the control on demand. Nodes are built first, then inserted under this node's handle
 * by AddNode, AddNodes or SetNodes, which store the returned handle. The attribute getters and
 * setters read the item with TryGetItem and then either go through the view's callbacks, when the
 * view is in callback mode for that attribute, or use the item's own fields. Navigation walks
 * handles with GetChild, GetNextItem and GetParent and returns newly created wrappers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static RegeditSharp.Controls.MyVirtualTreeView;

namespace RegeditSharp.Controls
{
    /// <summary>
    /// Navigation returns new wrapper objects, so to compare two wrappers for the same item,
    /// compare their _hitem values.
    /// </summary>
    public class MyVirtualTreeNode
    {
        /// <summary>
        /// Leaves the handle zero, so the node counts as not yet in the tree until an insert method
        /// assigns a handle.
        /// </summary>
        public MyVirtualTreeNode() { }

        /// <summary>
        /// Wraps an existing item handle without checking it; a zero handle gives a node that the
        /// walking methods treat as having no parent.
        /// </summary>
        public MyVirtualTreeNode(IntPtr hitem)
        {
            _hitem = hitem;
        }

        /// <summary>
        /// A node not yet in the tree, known by its text until it is inserted.
        /// </summary>
        public MyVirtualTreeNode(string text)
        {
            _Text = text;
        }
        /// <summary>
        /// Read only by GetText, and only while the handle is still zero; once the node is
        /// inserted, the control's text or the text callback takes over.
        /// </summary>
        private readonly string? _Text;
        /// <summary>
        /// Zero means the node is not in the tree. GetParent returns such a zero-handle node for a
        /// top-level item, and GetFullPath and GetRootNode use it as their stop marker.
        /// </summary>
        public IntPtr _hitem
        {
            get;
            private set;
        }
        /// <summary>
        /// Passed as lParam when the node is inserted and handed to the view's callbacks; LoadItem
        /// fills it from the control when it is still zero.
        /// </summary>
        public IntPtr Tag { get; set; } // from lParam
        public const int MAXKEYNAME = 256;

        public bool GetIsSelected(MyVirtualTreeView tv)
        {
            // Compares the masked state with the SELECTED bit itself, so other state bits on the
            // item do not affect the result.
            return (tv.TreeView_GetItemState(_hitem, ComCtl32.TVIS.SELECTED) == ComCtl32.TVIS.SELECTED);
        }

        public bool SetIsSelected(MyVirtualTreeView tv)
        {
            return tv.TreeView_SetItemState(_hitem, ComCtl32.TVIS.SELECTED, ComCtl32.TVIS.SELECTED);
        }

        public bool Delete(MyVirtualTreeView tv)
        {
            return tv.TreeView_DeleteItem(_hitem);
        }

        public bool DeleteAt(MyVirtualTreeView tv, int iIndex)
        {
            // Walks the children lazily only up to iIndex; ElementAt throws
            // ArgumentOutOfRangeException if the index is negative or past the last child.
            return GetNodes(tv).ElementAt(iIndex).Delete(tv);
        }

        public bool Select(MyVirtualTreeView tv)
        {
            return tv.TreeView_SelectItem(_hitem);
        }

        public bool SelectAndEnsureVisible(MyVirtualTreeView tv)
        {
            // Selecting, then selecting as first visible, scrolls the item to the top of the view;
            // the two codes are values, not flags, so they cannot be combined in one call.
            return tv.TreeView_Select(_hitem, ComCtl32.TVGN.CARET) && tv.TreeView_Select(_hitem, ComCtl32.TVGN.FIRSTVISIBLE);
        }

        public bool Toggle(MyVirtualTreeView tv)
        {
            return tv.TreeView_Expand(_hitem, (ComCtl32.TVE.TOGGLE));
        }

        public bool Expand(MyVirtualTreeView tv)
        {
            return tv.TreeView_Expand(_hitem, (ComCtl32.TVE.EXPAND));
        }

        public bool Collapse(MyVirtualTreeView tv)
        {
            return tv.TreeView_Expand(_hitem, (ComCtl32.TVE.COLLAPSE));
        }

        public bool CollapseAndRemove(MyVirtualTreeView tv)
        {
            // COLLAPSERESET makes the control delete the item's child items as well as collapse
            // it.
            return tv.TreeView_Expand(_hitem, ComCtl32.TVE.COLLAPSE | ComCtl32.TVE.COLLAPSERESET);
        }

        public IntPtr EditLabel(MyVirtualTreeView tv)
        {
            return tv.TreeView_EditLabel(_hitem);
        }

        public bool EnsureVisible(MyVirtualTreeView tv)
        {
            return tv.TreeView_EnsureVisible(_hitem);
        }

        public System.Drawing.Rectangle GetBounds(MyVirtualTreeView tv)
        {
            var lpRect = new User32.RECT();
            // A zero result means the control could not give the rectangle, so an empty rectangle
            // is returned instead of an unfilled RECT.
            if (IntPtr.Zero == tv.TreeView_GetItemRect(_hitem, ref lpRect, 1))
            {
                return System.Drawing.Rectangle.Empty;
            }
            return System.Drawing.Rectangle.FromLTRB(lpRect.left, lpRect.top, lpRect.right, lpRect.bottom);
        }

        /// <summary>
        /// Example: for Software under HKEY_CURRENT_USER under a top-level Computer item, the loop
        /// collects Software, HKEY_CURRENT_USER, Computer, inserting each one at the front. With
        /// includingMyComputer false the top-level text is dropped, giving HKEY_CURRENT_USER, the
        /// Separator, then Software. A node with a zero handle gives an empty string.
        /// </summary>
        public string GetFullPath(MyVirtualTreeView tv, bool includingMyComputer = true)
        {
            MyVirtualTreeNode ptrNode = this;
            List<string> result = new();
            while (ptrNode._hitem != IntPtr.Zero)
            {
                // The text is read before stepping to the parent, so the test below asks whether
                // the node just read has a parent. That is how the top-level item is left out.
                var strNodetext = ptrNode.GetText(tv);
                ptrNode = ptrNode.GetParent(tv);
                if (includingMyComputer ||
                    (!includingMyComputer && ptrNode._hitem != IntPtr.Zero))
                    result.Insert(0, strNodetext);
            }
            return string.Join(tv.Separator, result);
        }

        // Get

        public MyVirtualTreeNode? GetNodeAt(MyVirtualTreeView tv, int iPosition)
        {
            var pNodes = GetNodes(tv);
            if (pNodes is not null)
            {
                // ElementAtOrDefault gives null instead of throwing when iPosition is past the
                // last child.
                return pNodes.ElementAtOrDefault(iPosition);
            }
            return null;
        }

        /// <summary>
        /// A lazy iterator: each sibling handle is fetched only when the caller asks for the next
        /// element. Items added or deleted during enumeration therefore change what the remaining
        /// steps see.
        /// </summary>
        public IEnumerable<MyVirtualTreeNode> GetNodes(MyVirtualTreeView tv)
        {
            // first call msdn [in]  This value must be this value TVI_ROOT or a valid item handle or it will fail.
            // next call [in]  Returns pointer to the next treeview item if calling successful, NULL if fail or no more item in the tree,
            IntPtr vItemChild = tv.TreeView_GetChild(_hitem);
            if (vItemChild != IntPtr.Zero)
            {
                yield return new MyVirtualTreeNode(vItemChild);
                while (true)
                {
                    // TVGN.NEXT gives the next sibling; zero ends the walk after the last child.
                    if (IntPtr.Zero == (vItemChild = tv.TreeView_GetNextItem(vItemChild, MyVirtualTreeView.ComCtl32.TVGN.NEXT)))
                        break;
                    yield return new MyVirtualTreeNode(vItemChild);
                }
            }
        }

        /// <summary>
        /// Depth-first pre-order over items that exist in the control. For A with children A1 and
        /// A2, followed by B, it yields A, A1, A2, B. Children that have not been inserted yet are
        /// not visited, and the recursion depth equals the tree depth.
        /// </summary>
        public IEnumerable<MyVirtualTreeNode> GetRecursiveNodes(MyVirtualTreeView tv)
        {
            foreach (var vNode in GetNodes(tv))
            {
                yield return vNode;
                foreach (var childNodes in vNode.GetRecursiveNodes(tv))
                {
                    yield return childNodes;
                }
            }
        }

        public void SetNodes(MyVirtualTreeView tv, IEnumerable<MyVirtualTreeNode> pNodes)
        {
            foreach (var vNode in pNodes)
            {
                // Unlike AddNode, this ignores the view's IsXUseCallback settings and inserts
                // every item with no text and with text, children and both images all marked as
                // supplied by callback, and a state of 0.
                vNode._hitem = tv.TreeView_InsertItem(_hitem, IntPtr.Zero,
                                    ComCtl32.TVI.FIRST,
                                    vNode.Tag,
                                    null,
                                    true,
                                    false,
                                    true,
                                    0, true, 0, true, 0);
            }

            // Each item is inserted at FIRST, so the batch lands in reverse order; the sort
            // afterwards puts the children back in the control's sorted order.
            tv.TreeView_SortChildren(_hitem, false);
        }

        // Add
        public MyVirtualTreeNode AddNode(MyVirtualTreeView tv, MyVirtualTreeNode vNode, Func<MyVirtualTreeNode, string>? pCallbackText = null, ComCtl32.TVI tviAddOption = ComCtl32.TVI.FIRST, bool pbIsSortAfterInsert = true)
        {
            // In text-callback mode the control keeps no text, so null is passed. Otherwise the
            // caller's pCallbackText gives the label, and without it the item gets no text.
            var stringValue = tv.IsTextUseCallback ? null : (pCallbackText is not null ? pCallbackText(vNode) : null); // set to null for Callback  
            // For each attribute: if the view supplies it by callback, only the callback flag and
            // a placeholder are passed; otherwise the view's getter callback is called once now
            // and its result is stored in the item. The state callback also receives a new wrapper
            // for the parent (this node) and the chosen text.
            vNode._hitem = tv.TreeView_InsertItem(_hitem, IntPtr.Zero,
                                tviAddOption,
                                vNode.Tag,
                                stringValue,
                                tv.IsTextUseCallback,
                                tv.IsChildrenUseCallback ? false : (tv.CallbackGetHasChildren is not null ? tv.CallbackGetHasChildren(vNode, vNode.Tag) : false),
                                tv.IsChildrenUseCallback,
                                tv.IsImageUseCallback ? 0 : (tv.CallbackGetImage is not null ? tv.CallbackGetImage(vNode, vNode.Tag) : 0),
                                tv.IsImageUseCallback,
                                tv.IsSelectedImageUseCallback ? 0 : (tv.CallbackGetSelectedImage is not null ? tv.CallbackGetSelectedImage(vNode, vNode.Tag) : 0),
                                tv.IsSelectedImageUseCallback,
                                tv.IsStateUseCallback ? 0 : (tv.CallbackGetState is not null ? tv.CallbackGetState(vNode, vNode.Tag, new MyVirtualTreeNode(_hitem), stringValue) : 0));

            // With the default TVI.FIRST the newest item sits on top, so skipping the sort leaves
            // the children in reverse insertion order.
            if (pbIsSortAfterInsert)
            {
                tv.TreeView_SortChildren(_hitem, false);
            }
            return vNode;
        }

        public void AddNodes(MyVirtualTreeView tv, IEnumerable<MyVirtualTreeNode> pNodes, Func<MyVirtualTreeNode, string>? pCallbackText = null, Action<int>? pProgressCallback = null, bool bIsSortAfterInsert = true)
        {
            // Counts every element, null ones included. For three entries with one null, progress
            // reports 1, 2, 3 while only two items are inserted.
            var iProgressPosition = 0;
            foreach (var vNode in pNodes)
            {
                if (vNode is not null)
                {
                    var stringValue = tv.IsTextUseCallback ? null : (pCallbackText is not null ? pCallbackText(vNode) : null); // set to null for Callback
                    // FIRST when a sort follows, LAST otherwise, so that an unsorted batch keeps
                    // the enumeration order.
                    vNode._hitem = tv.TreeView_InsertItem(_hitem, IntPtr.Zero,
                                        (ComCtl32.TVI)(bIsSortAfterInsert ? ComCtl32.TVI.FIRST : ComCtl32.TVI.LAST),
                                        vNode.Tag,
                                        stringValue,
                                        tv.IsTextUseCallback,
                                        tv.IsChildrenUseCallback ? false : (tv.CallbackGetHasChildren is not null ? tv.CallbackGetHasChildren(vNode, vNode.Tag) : false),
                                        tv.IsChildrenUseCallback,
                                        tv.IsImageUseCallback ? 0 : (tv.CallbackGetImage is not null ? tv.CallbackGetImage(vNode, vNode.Tag) : 0),
                                        tv.IsImageUseCallback,
                                        tv.IsSelectedImageUseCallback ? 0 : (tv.CallbackGetSelectedImage is not null ? tv.CallbackGetSelectedImage(vNode, vNode.Tag) : 0),
                                        tv.IsSelectedImageUseCallback,
                                        tv.IsStateUseCallback ? 0 : (tv.CallbackGetState is not null ? tv.CallbackGetState(vNode, vNode.Tag, new MyVirtualTreeNode(_hitem), stringValue) : 0));
                }
                if (pProgressCallback is not null)
                {
                    pProgressCallback(++iProgressPosition);
                }
            }
            // The batch is sorted once after all inserts rather than after each item.
            if (bIsSortAfterInsert)
            {
                tv.TreeView_SortChildren(_hitem, false);
            }
        }

        // Count
        public int CountNodes(MyVirtualTreeView tv, bool pbRecursive = false)
        {
            // The three-argument call binds to the private overload; a zero start means counting
            // begins at this node's own handle.
            return (CountNodes(tv, pbRecursive, IntPtr.Zero));
        }

        /// <summary>
        /// Counts the direct children of the start item and, when Recurse is set, adds each child's
        /// own count. Example: two children, the first with three children of its own, gives 2 when
        /// not recursive and 2 + 3 = 5 when recursive.
        /// </summary>
        private int CountNodes(MyVirtualTreeView tv, bool Recurse = false, IntPtr startNode = default)
        {
            var nodeCount = 0;
            // get initial node
            var node = (startNode == IntPtr.Zero ? this._hitem : startNode); // init current node with root
            node = tv.TreeView_GetNextItem(node, MyVirtualTreeView.ComCtl32.TVGN.CHILD); // get child that is attached to root node
            while (node != IntPtr.Zero)
            {
                nodeCount ++;//do count up
                if (Recurse) 
                {
                    nodeCount += CountNodes(tv, Recurse, node); // start countNodes with startNode
                }                
                node = tv.TreeView_GetNextItem(node, MyVirtualTreeView.ComCtl32.TVGN.NEXT); // get next item
            }
            return nodeCount;
        }

        public MyVirtualTreeNode GetParent(MyVirtualTreeView tv)
        {
            // For a top-level item the control returns a zero handle, so the result is a node that
            // is not in the tree.
            return new MyVirtualTreeNode(tv.TreeView_GetParent(_hitem));
        }

        /// <summary>
        /// Climbs parent by parent and keeps the last non-zero handle. A top-level item returns a
        /// new wrapper for itself, and a zero handle returns a zero-handle node.
        /// </summary>
        public MyVirtualTreeNode GetRootNode(MyVirtualTreeView tv)
        {
            var pItemResult = _hitem;
            var pItemTemp = _hitem;
            while (pItemTemp != IntPtr.Zero)
            {
                pItemTemp = tv.TreeView_GetParent(pItemTemp);
                if (pItemTemp != IntPtr.Zero)
                {
                    pItemResult = pItemTemp;
                }
            }

            return new MyVirtualTreeNode(pItemResult);
        }

        public bool IsParentRoot(MyVirtualTreeView tv)
        {
            // A top-level item has no parent item: the control answers a zero handle for it.
            return tv.TreeView_GetParent(_hitem) == IntPtr.Zero;
        }

        public void LoadItem(MyVirtualTreeView tv)
        {
            // Queries the control only while Tag is zero, so a Tag set earlier is kept. An item
            // whose lParam really is zero is queried again on every call.
            if (this.Tag == IntPtr.Zero && TryGetItem(tv, ComCtl32.TVIF.PARAM, out var def))
                this.Tag = def.lParam;
        }

        /// <summary>
        /// The mask selects which fields the control fills. A text buffer is used only when the
        /// caller supplies one, with its size in characters; all other fields start at their
        /// defaults.
        /// </summary>
        public bool TryGetItem(MyVirtualTreeView tv, ComCtl32.TVIF mask, out ComCtl32.TVITEMW ret, IntPtr ptrBuffText = default, int iSizeBuffText = 0)
        {
            ret = new ComCtl32.TVITEMW();
            ret.hItem = _hitem;
            ret.mask = mask;
            ret.pszText = ptrBuffText;
            ret.cchTextMax = iSizeBuffText;

            if (tv.TreeView_GetItem(ref ret))
            {
                return true;
            }
            return false;
        }

        public string? GetText(MyVirtualTreeView tv)
        {
            // Before insertion the constructor text is returned. A zero handle without stored text
            // still goes on to query the control.
            if (_hitem == IntPtr.Zero && _Text is not null) return _Text;
            string? strResult = null;
            if (tv.IsTextUseCallback)
            {
                // In callback mode the item has no text of its own, so only lParam is read and
                // handed to CallbackGetString; the result is null when no callback is set.
                if (TryGetItem(tv, MyVirtualTreeView.ComCtl32.TVIF.PARAM, out var pItemGetItemTextOnly, IntPtr.Zero, 0))
                {
                    strResult = tv.CallbackGetString?.Invoke(this, pItemGetItemTextOnly.lParam);
                }
            }
            else
            {
                // copy on windows api
                unsafe
                {
                    // 512 bytes hold 256 UTF-16 characters, terminator included, and longer labels
                    // are cut to fit. The buffer lives on the stack only inside this block, so the
                    // text must be copied into a managed string here.
                    int iBuffSize = 512;
                    byte* ptrStrBuff = stackalloc byte[iBuffSize];
                    IntPtr ptrBuffText = new IntPtr(ptrStrBuff);
                    if (TryGetItem(tv, MyVirtualTreeView.ComCtl32.TVIF.TEXT, out var pItemGetItemTextOnly, ptrBuffText, iBuffSize / sizeof(char)))
                    {
                        // copy shared string return if succeed with windows api 
                        if (pItemGetItemTextOnly.pszText != IntPtr.Zero)
                        {
                            strResult = System.Runtime.InteropServices.Marshal.PtrToStringUni(pItemGetItemTextOnly.pszText);
                        }
                    }
                }
            }
            return strResult;
        }

        /// <summary>
        /// The name of the key, or of the computer, that the item shows.
        /// </summary>
        public string? GetKeyName(MyVirtualTreeView tv)
        {
            return GetText(tv);
        }

        public unsafe bool SetText(MyVirtualTreeView tv, string pText)
        {
            bool bResult = false;
            // The item is read first so that the lParam can be given to the setter callback. In
            // direct mode the same mask, including PARAM, is written back, which rewrites lParam
            // with its current value.
            if (TryGetItem(tv, MyVirtualTreeView.ComCtl32.TVIF.TEXT | MyVirtualTreeView.ComCtl32.TVIF.PARAM, out var pItem))
            {
                if (tv.IsTextUseCallback)
                {
                    tv.CallbackSetString?.Invoke(this, pItem.lParam, pText);
                    bResult = true;
                }
                else
                {
                    // Pins the string only for the duration of the SetItem call; the pointer must
                    // not be kept after the fixed block ends.
                    fixed (char* ptrChar = pText.AsSpan())
                    {
                        pItem.pszText = (IntPtr)ptrChar;
                        bResult = tv.TreeView_SetItem(ref pItem);
                    }
                }
            }
            return bResult;
        }

        /// <summary>
        /// Writes only the control's lParam; this node's Tag property is left unchanged.
        /// </summary>
        public bool SetParam(MyVirtualTreeView tv, IntPtr pParam)
        {
            var pItem = new MyVirtualTreeView.ComCtl32.TVITEMW()
            {
                hItem = this._hitem,
                lParam = pParam,
                mask = MyVirtualTreeView.ComCtl32.TVIF.PARAM
            };
            return tv.TreeView_SetItem(ref pItem);
        }

        public int GetImage(MyVirtualTreeView tv)
        {
            // -1 means the item could not be read; in callback mode with no callback set the
            // result is 0 instead.
            var iTempResult = -1;
            if (TryGetItem(tv, MyVirtualTreeView.ComCtl32.TVIF.IMAGE | MyVirtualTreeView.ComCtl32.TVIF.PARAM, out var pItem))
            {
                if (tv.IsImageUseCallback)
                {
                    iTempResult = tv.CallbackGetImage?.Invoke(this, pItem.lParam) ?? 0;
                }
                else
                {
                    iTempResult = pItem.iImage;
                }
            }
            return iTempResult;
        }

        public bool SetImage(MyVirtualTreeView tv, int pIndex)
        {
            bool bResult = false;
            if (TryGetItem(tv, MyVirtualTreeView.ComCtl32.TVIF.IMAGE | MyVirtualTreeView.ComCtl32.TVIF.PARAM, out var pItem))
            {
                // In callback mode the setter callback is notified and true is returned whether or
                // not a callback is set, since the control stores no image for the item.
                if (tv.IsImageUseCallback)
                {
                    tv.CallbackSetImage?.Invoke(this, pItem.lParam, pIndex);
                    bResult = true;
                }
                else
                {
                    pItem.iImage = pIndex;
                    bResult = tv.TreeView_SetItem(ref pItem);
                }
            }
            return bResult;
        }

        public int GetSelectedImage(MyVirtualTreeView tv)
        {
            // Same scheme as GetImage: -1 if the item could not be read, 0 in callback mode
            // without a callback.
            var iTempResult = -1;
            if (TryGetItem(tv, MyVirtualTreeView.ComCtl32.TVIF.PARAM | MyVirtualTreeView.ComCtl32.TVIF.SELECTEDIMAGE, out var pItem))
            {
                if (tv.IsSelectedImageUseCallback)
                {
                    iTempResult = tv.CallbackGetSelectedImage?.Invoke(this, pItem.lParam) ?? 0;
                }
                else
                {
                    iTempResult = pItem.iSelectedImage;
                }
            }
            return iTempResult;
        }

        public bool SetSelectedImage(MyVirtualTreeView tv, int pIndex)
        {
            var bResult = false;
            if (TryGetItem(tv, MyVirtualTreeView.ComCtl32.TVIF.PARAM | MyVirtualTreeView.ComCtl32.TVIF.SELECTEDIMAGE, out var pItem))
            {
                if (tv.IsSelectedImageUseCallback)
                {
                    tv.CallbackSetSelectedImage?.Invoke(this, pItem.lParam, pIndex);
                    bResult = true;
                }
                else
                {
                    pItem.iSelectedImage = pIndex;
                    bResult = tv.TreeView_SetItem(ref pItem);
                }
            }
            return bResult;
        }

        public bool GetHasChildren(MyVirtualTreeView tv)
        {
            var bResult = false;
            if (TryGetItem(tv, MyVirtualTreeView.ComCtl32.TVIF.PARAM | MyVirtualTreeView.ComCtl32.TVIF.CHILDREN, out var pItem))
            {
                if (tv.IsChildrenUseCallback)
                {
                    bResult = tv.CallbackGetHasChildren?.Invoke(this, pItem.lParam) ?? false;
                }
                else
                {
                    // Any positive cChildren counts as having children; the count itself is not
                    // exposed.
                    bResult = (pItem.cChildren > 0);
                }
            }
            return bResult;
        }

        public bool SetHasChildren(MyVirtualTreeView tv, bool pbHasChildren)
        {
            var bResult = false;
            if (TryGetItem(tv, MyVirtualTreeView.ComCtl32.TVIF.PARAM | MyVirtualTreeView.ComCtl32.TVIF.CHILDREN, out var pItem))
            {
                if (tv.IsChildrenUseCallback)
                {
                    tv.CallbackSetHasChildren?.Invoke(this, pItem.lParam, pbHasChildren);
                    bResult = true;
                }
                else
                {
                    // Only 0 or 1 is written, so a larger count already in the item is replaced by
                    // 1.
                    pItem.cChildren = pbHasChildren ? 1 : 0;
                    bResult = tv.TreeView_SetItem(ref pItem);
                }
            }
            return bResult;
        }

        public bool GetIsExpanded(MyVirtualTreeView tv)
        {
            // False is returned both when the item is collapsed and when it cannot be read.
            if (TryGetItem(tv, MyVirtualTreeView.ComCtl32.TVIF.STATE, out var pItem))
                return pItem.state.HasFlag(MyVirtualTreeView.ComCtl32.TVIS.EXPANDED);
            return false;
        }
    }
}
