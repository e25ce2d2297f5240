/*
 * Keeps extra dependency lines in a FlexyGantt's dependency list so that a dependency with a start
 * or end task hidden under a collapsed parent is still drawn, against a visible node instead. At
 * construction, each dependency whose two tasks have different collapsible parents is indexed
 * under its start parent and under its end parent. When a tree node collapses, the indexed
 * dependencies of that node and of its descendants that are not collapsed are turned into rerouted
 * dependencies through the caller's callbacks. These are appended to the same list and cached
 * under the collapsed node. Expanding the node finds them again by their ReroutedDependency link
 * and removes them. Changes to the list keep the indexes current, and the expansion handler is
 * attached on Loaded, detached on Unloaded, and removed with everything else by Dispose.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using MelleRa.Windows.Controls.Gantt;
using MelleRa.Windows.Controls.Gantt.Utils;
using System.Windows.Threading;

namespace MelleRa.Windows.Controls.FlexyGantt
{
    //Design:
    // This class is an assistant class which goes hand in hand with the FlexyGantt control. 
    // It assumes the responsability of computing the dependency paths that need to be drawn whenever the parent tasks along the routes
    // are collapsed
    // *Assume task ABC with dependency A---->B. C has A as its parent task and B has BCC as its parent tasks.
    // *Consider that there is a dependency B----->A than when ABC is collapsed it is required that a dependency line B------->ABC*
    // should be drawn. 
    public class DependencyLinesReroutingManager : IDisposable
    {
        /// <summary>
        /// Original dependencies grouped by the collapsible parent of their start task; only
        /// dependencies whose start and end parents differ are listed.
        /// </summary>
        DepInfosListedByParent DependencyInfosListedByStartParent = null;

        /// <summary>
        /// Same grouping, keyed by the collapsible parent of the end task; a dependency with both
        /// parents set appears in both lookups.
        /// </summary>
        DepInfosListedByParent DependencyInfosListedByEndParent = null;

        /// <summary>
        /// Rerouted dependencies created because their source's start side was hidden, grouped
        /// under the collapsed parent they were created for, so expanding that parent can find and
        /// drop them.
        /// </summary>
        DepInfosListedByParent ReroutedDepInfosListedByStartTask = null;
        /// <summary>
        /// Counterpart for rerouted dependencies whose end side was hidden.
        /// </summary>
        DepInfosListedByParent ReroutedDepInfosListedByEndTask = null;

        /// <summary>
        /// The gantt's DependencyListSource; rerouted dependencies are added to and removed from
        /// this same list, which is how they get drawn.
        /// </summary>
        IList<object> DepListInfo = null;

        FlexyGantt fxgantt = null;

        GetCollapsibleParentCallback getCollapsibleParent;
        CreteReroutedDependencyCallback createReroutedDependency;
        GetGridChildrenOfParentCallback getGridChildrenOfParent;
        GetVisibleParentCallback getVisibleParent;

        /// <summary>
        /// While true, list change notifications are ignored entirely.
        /// </summary>
        bool ignoreCollectionChange = false;

        /// <summary>
        /// Data items whose tree nodes were collapsed and not yet expanded again; only the keys
        /// matter. The recursive collapse and expand walks skip these items, and an empty
        /// dictionary makes expansion a no-op.
        /// </summary>
        Dictionary<object, bool> _orgCollapsedState = new Dictionary<object, bool>();

        //Construcor
        public DependencyLinesReroutingManager(FlexyGantt flexyGantt,
                                                GetCollapsibleParentCallback getCollapsibleParentCallback,
                                                GetVisibleParentCallback getVisibleParentCallback,
                                                CreteReroutedDependencyCallback createReroutedDependencyCallback,
                                                GetGridChildrenOfParentCallback getGridChildrenOfParent)
        {
            // Collapse, expand and list changes invoke these callbacks without null checks, so all
            // four are required up front.
            if (getCollapsibleParentCallback == null)
                throw new ArgumentException("getCollapsibleParentCallback cannot be null.");
            if(getVisibleParentCallback==null)
                throw new ArgumentException("getVisibleParentCallback cannot be null.");
            if (createReroutedDependencyCallback == null)
                throw new ArgumentException("creteReroutedDependencyCallback cannot be null.");
            if (getGridChildrenOfParent == null)
                throw new ArgumentException("getGridChildrenOfParent cannot be null.");

            //store the callbacks
            this.getCollapsibleParent = getCollapsibleParentCallback;
            this.getVisibleParent = getVisibleParentCallback;
            this.createReroutedDependency = createReroutedDependencyCallback;
            this.getGridChildrenOfParent = getGridChildrenOfParent;

            fxgantt = flexyGantt;

            IEnumerable listInfo = fxgantt.DependencyListSource;

            //do null's check
            if (listInfo == null)
                throw new ArgumentException("The flexyGantt's DependencyListSource is null. Use this utility only if you intend to set DependencyListSource and after you set DependencyListSource.");

            // The list must be writable as IList<object> because rerouted dependencies are
            // inserted into it, and observable so later edits can update the indexes.
            if (!(listInfo is IList<object>))
                throw new ArgumentException("The flexyGantt's DependencyListSource should be of type IList<object>.");

            if (!(listInfo is INotifyCollectionChanged))
                throw new ArgumentException("The flexyGantt's DependencyListSource should be of type INotifyCollectionChanged.");

            DepListInfo = listInfo as IList<object>;

            // Indexes the existing dependencies before any handler is attached, so the lookups
            // exist when the first event arrives.
            ProcessDepList();

           //we need to be sure if the graph is totally loaded before trying to compute alternative paths
            fxgantt.Loaded += new RoutedEventHandler(fxgantt_Loaded);
            // Loaded does not fire again for a control that is already loaded, so the handler is
            // run directly to hook the tree's expansion event.
            if (flexyGantt.IsLoaded)
                fxgantt_Loaded(null,null);

            //when Unloaded remove the loaded handler
            //Do not do the rest of the clean up as we may just be doing a tab switch (this is for tab switch)..and we do not want the
            //callback/collections to be null in this scenario
            fxgantt.Unloaded += new RoutedEventHandler(fxgantt_Unloaded);

          //Listen for dependency event changes so that we recompute again
            if (DepListInfo is INotifyCollectionChanged)
            {
                ((INotifyCollectionChanged)DepListInfo).CollectionChanged += new NotifyCollectionChangedEventHandler(listInfo_CollectionChanged);
            }
        }
        /// <summary>
        /// Detaches all handlers and empties the four lookups and the collapsed-state record.
        /// Removing with new delegate instances works because delegates compare equal by target and
        /// method. The gantt and list references are cleared, so no handler here should run
        /// afterwards.
        /// </summary>
        public void Dispose()
        {
            // FlexyTree is checked because the expansion handler was only attached if the control
            // loaded; removing a handler that was never added has no effect.
            if(fxgantt.FlexyTree!= null)
                fxgantt.FlexyTree.NodeExpansionStateChanged -= new NodeExpansionStateChangedEventHandler(FlexyTree_NodeExpansionStateChanged);

            fxgantt.Loaded -= new RoutedEventHandler(fxgantt_Loaded);
            fxgantt.Unloaded -= new RoutedEventHandler(fxgantt_Unloaded);
            if (DepListInfo is INotifyCollectionChanged)
            {
                ((INotifyCollectionChanged)DepListInfo).CollectionChanged -= new NotifyCollectionChangedEventHandler(listInfo_CollectionChanged);
            }

            getCollapsibleParent = null;
            createReroutedDependency = null;
            fxgantt = null;
            DepListInfo = null;

            _orgCollapsedState.Clear();
            _orgCollapsedState = null;

            DependencyInfosListedByEndParent.Clear();
            DependencyInfosListedByStartParent.Clear();
            ReroutedDepInfosListedByStartTask.Clear();
            ReroutedDepInfosListedByEndTask.Clear();
        }

        /// <summary>
        /// Runs on every load, including after an Unloaded such as a tab switch, so the expansion
        /// handler is attached again each time.
        /// </summary>
        private void fxgantt_Loaded(object sender, RoutedEventArgs e)
        {
            fxgantt.FlexyTree.NodeExpansionStateChanged += new NodeExpansionStateChangedEventHandler(FlexyTree_NodeExpansionStateChanged);
        }
        private void fxgantt_Unloaded(object sender, RoutedEventArgs e)
        {
            fxgantt.FlexyTree.NodeExpansionStateChanged -= new NodeExpansionStateChangedEventHandler(FlexyTree_NodeExpansionStateChanged);
        }

        private void listInfo_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (ignoreCollectionChange)
                return;

            // A reset carries no item lists, so all four lookups are rebuilt from the current list
            // contents.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                ProcessDepList();
                return;
            }

            if (e.OldItems != null)
            {
                foreach (var  item in e.OldItems)
                {
                    IFGDependencyInfo removedInfo = (IFGDependencyInfo)item;

                    // Removal is queued on the dispatcher rather than run during the notification;
                    // removedInfo is declared inside the loop, so each queued action keeps its own
                    // item.
                    fxgantt.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                        (Action)(() =>
                        {
                            ProcessDependencyRemove(removedInfo);
                        }));


                }
            }

            if (e.NewItems != null)
            {
                foreach (var  item in e.NewItems)
                {
                    IFGDependencyInfo depInfo = null;

                    if (!(item is IFGDependencyInfo))
                        throw new Exception("Encountered an object in FlexyGantt's DependencyListSource that does not implement IFGDependencyInfo. This is not supported.");

                    depInfo = item as IFGDependencyInfo;

                    // The new dependency is indexed at once, while rerouting it for a parent that
                    // is already collapsed is deferred to the dispatcher queue.
                    ProcessDependencyAdd(depInfo);
                    
                    fxgantt.Dispatcher.BeginInvoke(
                           DispatcherPriority.Normal,
                           (Action)(() =>
                           {
                               // If the start task's collapsible parent differs from the end's and
                               // that parent's node is currently collapsed, the dependency is
                               // rerouted now, as ProcessCollapse would have done had it existed
                               // at collapse time.
                               object collapsibleStart = getCollapsibleParent.Invoke(depInfo.StartTask);

                               if (collapsibleStart != null && collapsibleStart != getCollapsibleParent.Invoke(depInfo.EndTask))
                               {
                                   FlexyNodeData fndStart = fxgantt.FlatTreeItemsSource.GetItemFromDataSource(collapsibleStart) as FlexyNodeData;

                                   if (fndStart != null && !fndStart.TreeViewItem.IsExpanded)
                                       OnProcessDepStartInChildOnCollapse(depInfo, collapsibleStart, ReroutedDepInfosListedByStartTask);
                               }

                               // End side, handled the same way against the end task's collapsible
                               // parent.
                               object collapsibleEnd = getCollapsibleParent.Invoke(depInfo.EndTask);

                               if (collapsibleEnd != null && collapsibleEnd != collapsibleStart)
                               {
                                   FlexyNodeData fndEnd = fxgantt.FlatTreeItemsSource.GetItemFromDataSource(collapsibleEnd) as FlexyNodeData;

                                   if (fndEnd != null && !fndEnd.TreeViewItem.IsExpanded)
                                       OnProcessDepEndInChildOnCollapse(depInfo, collapsibleEnd, ReroutedDepInfosListedByEndTask);
                               }

                           }));
                }
            }
        }

        /// <summary>
        /// Turns tree collapse and expand events into rerouting; the node's data context is the key
        /// used by every lookup.
        /// </summary>
        void FlexyTree_NodeExpansionStateChanged(object sender, NodeExpansionStateChangedEventArgs e)
        {
            object orgTreeItemDataContext = e.TreeViewItem.DataContext;

            if (!e.TreeViewItem.IsExpanded)
            {
                // The node is recorded before processing, so a later collapse of an ancestor skips
                // this subtree.
                _orgCollapsedState[orgTreeItemDataContext] = true;
                ProcessCollapse(e.TreeViewItem.DataContext);
            }
            else
            {
                // With nothing recorded as collapsed there are no rerouted lines to remove, so
                // expansions seen before any collapse are ignored.
                if (_orgCollapsedState.Count == 0)
                    return;//avoid processing chapsulation that is initial and put other node in an unexpanded state..we don't want that to happen

                _orgCollapsedState.Remove(orgTreeItemDataContext);

                ProcessExpand(e.TreeViewItem.DataContext);

            }
        }

        /// <summary>
        /// Walks depth first, handling each child not recorded as collapsed before the item itself.
        /// Example: collapsing P with child C and grandchild G handles G, then C, then P. If C is
        /// recorded as collapsed, both C and G are skipped. A null children result ends the walk
        /// for that item without handling its own dependencies.
        /// </summary>
        void ProcessCollapse(object item)
        {
            IEnumerable childrenview = getGridChildrenOfParent(item);
            if (childrenview == null)
                return;

            foreach (var  childitem in childrenview)
            {
                if (!_orgCollapsedState.ContainsKey(childitem))
                    ProcessCollapse(childitem);
            }

            // A null entry means no indexed dependency starts (or ends) under this item.
            var infoCollapsibleStart = DependencyInfosListedByStartParent[item];
            var infoCollapsibleEnd = DependencyInfosListedByEndParent[item];

            if (infoCollapsibleStart != null)
            {
                OnProcessDepStartsInChildrenOnCollapse(infoCollapsibleStart);
            }
            if (infoCollapsibleEnd != null)
            {
                OnProcessDepEndsInChildrenOnCollapse(infoCollapsibleEnd);
            }
        }
        /// <summary>
        /// Mirrors ProcessCollapse in the same depth-first order, removing the rerouted lines that
        /// the collapse created for the item and its descendants that are not collapsed.
        /// </summary>
        void ProcessExpand(object item)
        {
            IEnumerable childrenview = getGridChildrenOfParent(item);

            if (childrenview == null)
                return;

            foreach (var childitem in childrenview)
            {
                if (!_orgCollapsedState.ContainsKey(childitem))
                    ProcessExpand(childitem);
            }

            var infoCollapsibleStart = DependencyInfosListedByStartParent[item];
            var infoCollapsibleEnd = DependencyInfosListedByEndParent[item];

            if (infoCollapsibleStart != null)
            {
                OnProcessDepStartsInChildrenOnExpand(infoCollapsibleStart);
            }
            if (infoCollapsibleEnd != null)
            {
                OnProcessDepEndsInChildrenOnExpand(infoCollapsibleEnd);
            }

        }


        /// <summary>
        /// Adding to DepListInfo puts the rerouted line on the chart; the cache entry under
        /// rootItem is what the expand and remove paths later search.
        /// </summary>
        void AddDepToViewAndAddToCache(IFGDependencyInfo newInfo, DepInfosListedByParent list, object rootItem)
        {

            DepListInfo.Add(newInfo);
            AddReroutedDependencyToLookUpList(list, newInfo, rootItem);


        }

        /// <summary>
        /// Reroutes each dependency whose start task sits under depInfosInParent.Parent; that
        /// parent serves both as the root for the visible-node lookup and as the cache key.
        /// </summary>
        void OnProcessDepStartsInChildrenOnCollapse(DepInfosInParent depInfosInParent)
        {
            List<IFGDependencyInfo> infos = depInfosInParent.DepInfos;
          
          
            for (int i = 0; i < infos.Count; i++)
            {
                OnProcessDepStartInChildOnCollapse(infos[i], depInfosInParent.Parent, ReroutedDepInfosListedByStartTask);
            }

        }

        /// <summary>
        /// Replaces the hidden start with the node getVisibleParent returns for it under rootStart,
        /// keeping the original end and type; ReroutedDependency links back to the original so
        /// expansion can find it.
        /// </summary>
        void OnProcessDepStartInChildOnCollapse(IFGDependencyInfo depInfo, object rootStart, DepInfosListedByParent reRoutedListByStartTask)
        {
            object child = getVisibleParent(depInfo.StartTask, rootStart);

            IFGDependencyInfo reroutedInfo = createReroutedDependency(child, depInfo.EndTask,depInfo.DependencyType);

            reroutedInfo.ReroutedDependency = depInfo;

            //get if rootStart already has it in ReroutedDepInfosListedByTask
            var currentDepinfo= FindReroutedDepInfo(reRoutedListByStartTask, rootStart, reroutedInfo.StartTask, reroutedInfo.EndTask, depInfo.DependencyType);

            // Merges equal lines. Example: A1->B and A2->B both start under collapsed P and both
            // map to visible node P. The first dependency makes P->B; the second finds that match
            // and adds nothing. The object built for it by createReroutedDependency is simply
            // dropped.
            if(currentDepinfo== null)
                AddDepToViewAndAddToCache(reroutedInfo, reRoutedListByStartTask, rootStart);
                      
           
        }

        void OnProcessDepEndsInChildrenOnCollapse(DepInfosInParent depInfosInParent)
        {
            List<IFGDependencyInfo> infos = depInfosInParent.DepInfos;


            for (int i = 0; i < infos.Count; i++)
            {
                OnProcessDepEndInChildOnCollapse(infos[i], depInfosInParent.Parent, ReroutedDepInfosListedByEndTask);
            }
        }


        /// <summary>
        /// End-side counterpart: the hidden end is replaced by its visible node under rootEnd and
        /// the start is kept.
        /// </summary>
        void OnProcessDepEndInChildOnCollapse(IFGDependencyInfo depInfo, object rootEnd, DepInfosListedByParent reRoutedListByEndTask)
        {
            object child = getVisibleParent.Invoke(depInfo.EndTask, rootEnd);

            IFGDependencyInfo reroutedInfo = createReroutedDependency.Invoke(depInfo.StartTask, child, depInfo.DependencyType);

            reroutedInfo.ReroutedDependency = depInfo;

            var currentdepInfo = FindReroutedDepInfo(reRoutedListByEndTask, rootEnd, reroutedInfo.StartTask, reroutedInfo.EndTask, depInfo.DependencyType);

            if(currentdepInfo == null)
                AddDepToViewAndAddToCache(reroutedInfo, reRoutedListByEndTask, rootEnd);
        }


        void OnProcessDepStartsInChildrenOnExpand(DepInfosInParent depInfosInParent)
        {
            List<IFGDependencyInfo> infos = depInfosInParent.DepInfos;


            for (int i = 0; i < infos.Count; i++)
            {
                OnProcessDepStartInChildOnExpand(infos[i], depInfosInParent.Parent, ReroutedDepInfosListedByStartTask);
            }
        }

        /// <summary>
        /// Matches by the link to depInfo, not by endpoints. For the merged P-&gt;B above, only
        /// A1-&gt;B finds it, so expanding for A2-&gt;B does nothing.
        /// </summary>
        void OnProcessDepStartInChildOnExpand(IFGDependencyInfo depInfo, object rootStart, DepInfosListedByParent reRoutedListByStartTask)
        {
            IFGDependencyInfo reroutedDepInfo = FindReroutedDepInfo(reRoutedListByStartTask, rootStart, depInfo);

            if (reroutedDepInfo != null)
            {
                ClearReroutedDepInfoFromCache(reRoutedListByStartTask, rootStart, reroutedDepInfo);
            }
        }

        void OnProcessDepEndsInChildrenOnExpand(DepInfosInParent depInfosInParent)
        {
            List<IFGDependencyInfo> infos = depInfosInParent.DepInfos;


            for (int i = 0; i < infos.Count; i++)
            {
                OnProcessDepEndInChildOnExpand(infos[i], depInfosInParent.Parent, ReroutedDepInfosListedByEndTask);
            }
        }

        void OnProcessDepEndInChildOnExpand(IFGDependencyInfo depInfo, object rootEnd, DepInfosListedByParent reRoutedListByEndTask)
        {
            IFGDependencyInfo reroutedDepInfo = FindReroutedDepInfo(reRoutedListByEndTask, rootEnd, depInfo);

            if (reroutedDepInfo != null)
            {
                ClearReroutedDepInfoFromCache(reRoutedListByEndTask, rootEnd, reroutedDepInfo);
            }
        }

        //this method also does the clean up on cache
        void ClearReroutedDepInfoFromCache(DepInfosListedByParent list, object rootItem, IFGDependencyInfo reroutedDepInfo)
        {
            
            // Removing the line from DepListInfo takes it off the chart and also raises a removal
            // notification on the list; the root's entry is dropped once it holds no more lines.
            DepInfosInParent depinfoslist = list[rootItem];
            
            if (depinfoslist!= null && depinfoslist.DepInfos.Contains(reroutedDepInfo))
            {
                depinfoslist.DepInfos.Remove(reroutedDepInfo);
                DepListInfo.Remove(reroutedDepInfo);
                if (depinfoslist.DepInfos.Count == 0)
                {
                    list.Remove(depinfoslist);
                }
            }
            
        }
       
        /// <summary>
        /// Searches only rootTask's entry, matching start and end by reference and type by
        /// equality; returns null if there is no entry or no match.
        /// </summary>
        IFGDependencyInfo FindReroutedDepInfo(DepInfosListedByParent list, object rootTask, object startTask, object endTask, MelleRa.Windows.Controls.Gantt.DependencyType depType)
        {
            if (list.ContainsKey(rootTask))
            {
                DepInfosInParent depInfosInParent = list[rootTask];

                foreach (var  depcheck in depInfosInParent.DepInfos)
                {
                    if (depcheck.StartTask == startTask && 
                        depcheck.EndTask == endTask && 
                        depcheck.DependencyType == depType)
                        return depcheck;
                }
            }

            return null;   
        }

        /// <summary>
        /// Finds the rerouted line whose ReroutedDependency is the given original dependency,
        /// compared by reference; returns null if there is none.
        /// </summary>
        IFGDependencyInfo FindReroutedDepInfo(DepInfosListedByParent list, object rootTask, object orgDepInfo)
        {
            if (list.ContainsKey(rootTask))
            {
                DepInfosInParent depInfosInParent = list[rootTask];

                foreach (var depcheck in depInfosInParent.DepInfos)
                {
                    if (depcheck.ReroutedDependency == orgDepInfo)
                        return depcheck;

                }
            }

            return null;
        }

        /// <summary>
        /// Replaces all four lookups, including the rerouted caches, with empty ones, then indexes
        /// each list item; any item that is not an IFGDependencyInfo throws.
        /// </summary>
        void ProcessDepList()
        {
            DependencyInfosListedByStartParent = new DepInfosListedByParent();
            DependencyInfosListedByEndParent = new DepInfosListedByParent();
            ReroutedDepInfosListedByStartTask = new DepInfosListedByParent();
            ReroutedDepInfosListedByEndTask = new DepInfosListedByParent();
            foreach (object info in DepListInfo)
            {
                if (!(info is IFGDependencyInfo))
                    throw new Exception("Encountered an object in FlexyGantt's DependencyListSource that does not implement IFGDependencyInfo. This is not supported.");

                ProcessDependencyAdd(info as IFGDependencyInfo);

                
            }


            
        }

        /// <summary>
        /// Example: A under P and B with no collapsible parent gives A-&gt;B one entry, under P in
        /// the start lookup. A-&gt;B is not indexed if both tasks share a parent or neither has
        /// one.
        /// </summary>
        void ProcessDependencyAdd(IFGDependencyInfo depInfo)
        {
           

            object collapsibleStart = getCollapsibleParent.Invoke(depInfo.StartTask);
            object collapsibleEnd = getCollapsibleParent.Invoke(depInfo.EndTask);

            if (collapsibleStart == null && collapsibleEnd == null)
                return;

            if (collapsibleStart == collapsibleEnd)//if start and end in same parent, this cannot be collapsed anyway
                return;

            if (collapsibleStart != null)
                AddDepndencyToLookUpList(DependencyInfosListedByStartParent, depInfo, collapsibleStart);
            if (collapsibleEnd != null)
                AddDepndencyToLookUpList(DependencyInfosListedByEndParent, depInfo, collapsibleEnd);
        }
        /// <summary>
        /// Reverses ProcessDependencyAdd and also removes any rerouted line made from this
        /// dependency. The parents are looked up again when this runs after the dispatcher delay,
        /// so they must still match the ones used on add for the entries to be found.
        /// </summary>
        void ProcessDependencyRemove(IFGDependencyInfo depInfo)
        {
            object collapsibleStart = getCollapsibleParent.Invoke(depInfo.StartTask);
            object collapsibleEnd = getCollapsibleParent.Invoke(depInfo.EndTask);

            if (collapsibleStart == null && collapsibleEnd == null)
                return;

            if (collapsibleStart== collapsibleEnd)//if start and end in same parent, this cannot be collapsed anyway
                return;

            if (collapsibleStart != null)
            {
                ClearDependencyFromLookUpList(DependencyInfosListedByStartParent, depInfo, collapsibleStart);
                RemoveStartReroutedDepInfo(depInfo, collapsibleStart);
            }
            if (collapsibleEnd != null)
            {
                ClearDependencyFromLookUpList(DependencyInfosListedByEndParent, depInfo, collapsibleEnd);
                RemoveEndReroutedDepInfo(depInfo, collapsibleEnd);

                
            }



        }

        void RemoveStartReroutedDepInfo(IFGDependencyInfo depInfo, object rootStart)
        {
            IFGDependencyInfo reroutedDepInfo = FindReroutedDepInfo(ReroutedDepInfosListedByStartTask, rootStart, depInfo);
            
            if(reroutedDepInfo!=null)
                ClearReroutedDepInfoFromCache(ReroutedDepInfosListedByStartTask, rootStart, reroutedDepInfo);
        }

        void RemoveEndReroutedDepInfo(IFGDependencyInfo depInfo, object rootEnd)
        {
            IFGDependencyInfo reroutedDepInfo = FindReroutedDepInfo(ReroutedDepInfosListedByEndTask, rootEnd, depInfo);

            if (reroutedDepInfo != null)
                ClearReroutedDepInfoFromCache(ReroutedDepInfosListedByEndTask, rootEnd, reroutedDepInfo);
        }

        /// <summary>
        /// Creates the parent's entry with a one-item list on first use and otherwise appends;
        /// there is no duplicate check, so adding the same dependency twice lists it twice.
        /// </summary>
        void AddDepndencyToLookUpList(DepInfosListedByParent chilDepCollection, IFGDependencyInfo childDepInfo, object parentItem)
        {
            if (!chilDepCollection.ContainsKey(parentItem))
            {
                List<IFGDependencyInfo> infos = new List<IFGDependencyInfo>();
                infos.Add(childDepInfo);
                DepInfosInParent depinfoslist = new DepInfosInParent(parentItem, infos);
                chilDepCollection.Add(depinfoslist);
            }
            else
            {
                chilDepCollection[parentItem].DepInfos.Add(childDepInfo);
            }

        }

        /// <summary>
        /// List.Remove drops only the first occurrence; an entry left empty is removed, so
        /// ContainsKey is false for parents with nothing listed.
        /// </summary>
        void ClearDependencyFromLookUpList(DepInfosListedByParent chilDepCollection, IFGDependencyInfo childDepInfo, object parentItem)
        {

            if (chilDepCollection.ContainsKey(parentItem))
            {
                chilDepCollection[parentItem].DepInfos.Remove(childDepInfo);
                if (chilDepCollection[parentItem].DepInfos.Count == 0)
                    chilDepCollection.Remove(chilDepCollection[parentItem]);
            }
        }

        /// <summary>
        /// Same insertion rule, used for the two rerouted caches.
        /// </summary>
        void AddReroutedDependencyToLookUpList(DepInfosListedByParent chilDepCollection, IFGDependencyInfo childDepInfo, object parentItem)
        {
            if (!chilDepCollection.ContainsKey(parentItem))
            {
                List<IFGDependencyInfo> infos = new List<IFGDependencyInfo>();
                infos.Add(childDepInfo);
                DepInfosInParent depinfoslist = new DepInfosInParent(parentItem, infos);
                chilDepCollection.Add(depinfoslist);
            }
            else
            {
                chilDepCollection[parentItem].DepInfos.Add(childDepInfo);
            }

        }

        
    }

    /// <summary>
    /// Enumerates dependecies for a alternative path for a parent task
    /// </summary>
    class DepInfosInParent
    {
        /// <summary>
        /// The parent data item the dependencies are grouped under; it is also this entry's lookup
        /// key.
        /// </summary>
        public object Parent { get; private set; }

        /// <summary>
        /// Held by reference in the lookup; callers add to and remove from this list directly.
        /// </summary>
        public List<IFGDependencyInfo> DepInfos { get; private set; }

        public DepInfosInParent(object parent, List<IFGDependencyInfo> depInfos)
        {
            Parent = parent;
            DepInfos = depInfos;
        }
    }

    /// <summary>
    /// Lookup whose key comes from each stored value's Parent, so whole entries are added and
    /// removed and found by parent item.
    /// </summary>
    class DepInfosListedByParent : MelleRa.Windows.Controls.Gantt.Utils.LookUpList<object, DepInfosInParent>
    {   
        protected override object GetKeyFromValue(DepInfosInParent value)
        {
            return value.Parent;
        }
    }
}
