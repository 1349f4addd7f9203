/// <summary>
/// Controls logic for navigation through different class nodes
/// </summary>
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using UnityEngine.UI;

namespace Component_Commerce
{
    /// <summary>
    /// Keeps the class tree as a dictionary of top-level class nodes keyed by id, plus a per-node
    /// flag map that decides which children are listed. It flattens the tree into rows for the
    /// scroll view, adds create buttons to those rows, and sends creations and reorderings through
    /// the request manager. After each change it downloads the whole tree again from the backend
    /// and rebuilds the rows.
    /// </summary>
    public class TreeClassController : MonoBehaviour, ITreeClassController
    {
        [SerializeField] StudioScrollController studioScrollController = default;
        [SerializeField] TreeButtonData buttonTree = default;
        [SerializeField] TreeEditor treeEditor = default;
        [SerializeField] ClassesEditorStatusDisplay classesEditorStatusDisplay = default;
        
        /// <summary>
        /// Created on the first Initialize only, kept across scene loads, and reused by later
        /// calls.
        /// </summary>
        ClassesRequestManager classRequestsManager;
        
        /// <summary>
        /// Top-level class nodes keyed by id, replaced on each successful fetch and rebuilt in
        /// num_order order by CreateTree.
        /// </summary>
        private Dictionary<string, ClassData> classesInTree = new Dictionary<string, ClassData>();
        /// <summary>
        /// Lives across tree reloads, so each node's flag survives redownloads. Children are added
        /// to the row list only when a node's flag is true.
        /// </summary>
        private Dictionary<string, bool> collapsedNodesById = new Dictionary<string, bool>();
        /// <summary>
        /// The flat row list shown by the scroll view, cleared and refilled by every CreateTree.
        /// </summary>
        private List<TreeScrollButtonData> currentTreeNodesList = new List<TreeScrollButtonData>();
        
        /// <summary>
        /// Set whenever a node row is selected; if set, Initialize reopens this node instead of the
        /// first class.
        /// </summary>
        public TreeObject workingTreeNode = null;
        
        string _currentSelectedNodeId = "";
        
        public string currentSelectedNodeId {
            get => _currentSelectedNodeId;
            set => _currentSelectedNodeId = value;
        }

        public int totalClasses => classesInTree.Count;

        /// <summary>
        /// Row building waits for the backend fetch. Afterwards, if any class exists, its first
        /// entry becomes the selected id and the editor opens on the working node if one is set, or
        /// on that class otherwise.
        /// </summary>
        public void Initialize(ClassData lessonClass)
        {
            classesEditorStatusDisplay.Initialize();
            
            if (classRequestsManager == null)
            {
                classRequestsManager = new GameObject("ClassesRequestManager").AddComponent<ClassesRequestManager>();
                classRequestsManager.InjectDependencies(classesEditorStatusDisplay);
                // Detaching before attaching keeps the handler from being registered twice.
                classRequestsManager.onLostConnectionError -= HandleConnectionError;
                classRequestsManager.onLostConnectionError += HandleConnectionError;
                DontDestroyOnLoad(classRequestsManager);
            }
            
            // Selection and the dictionary are reset before the fetch, so a failed fetch leaves an
            // empty tree.
            currentSelectedNodeId = "";
            classesInTree = new Dictionary<string, ClassData>();
            treeEditor.Initialize(this, classRequestsManager);
            buttonTree.gameObject.SetActive(false);
            GetClassesFromBackend(p_sucess =>
            {
                CreateTree();
                
                if (classesInTree.Count > 0)
                {
                    // CreateTree has just rebuilt the dictionary in num_order order, and this
                    // takes its first enumerated entry.
                    var classNode = classesInTree.FirstOrDefault().Value;
                    currentSelectedNodeId = classNode.id;
                    if (workingTreeNode != null)
                    {
                        UnityEngine.Debug.Log("Returning from Edit Song " + workingTreeNode.title);
                        treeEditor.OpenEditor(workingTreeNode);
                    }
                    else
                    {
                        treeEditor.OpenEditor(classNode);
                    }
                }
            });
        }

        /// <summary>
        /// Hides both editors and shows the network popup. Its callback switches the home
        /// controller to the Contents tab without saving.
        /// </summary>
        void HandleConnectionError()
        {
            treeEditor.CloseEditors();
            Commerce.Instance.ShowPopupNetworkProblem(() =>
            {
                Commerce.Instance.HomeController.ChangeTabIgnoreSave("Contents");
            });
        }

        /// <summary>
        /// The rows are rebuilt even when the fetch fails, and the fetch's success is passed to the
        /// callback.
        /// </summary>
        public void RedownloadTree(Action<bool> finishCallback = null)
        {
            GetClassesFromBackend(sucess =>
            {
                CreateTree();
                finishCallback?.Invoke(sucess);
            });
        }

        /// <summary>
        /// Success replaces the whole dictionary, and when ids repeat the first class received is
        /// kept. An empty result closes the editors. Failure leaves the dictionary as it was and
        /// runs the connection-error handling. The callback runs in every case.
        /// </summary>
        void GetClassesFromBackend(Action<bool> finishCallback = null)
        {
            Commerce.Instance.Waiting = true;
            classRequestsManager.TryGetFullTree((success, classes) =>
            {
                Commerce.Instance.Waiting = false;
                if (success)
                {
                    classesInTree.Clear();

                    if (classes.Count > 0)
                    {
                        foreach (ClassData c in classes)
                        {
                            // Sorting also seeds the collapse flags of every node down to lessons.
                            SortNodesInClass(c);
                            if (!classesInTree.ContainsKey(c.id))
                            {
                                classesInTree.Add(c.id, c);
                            }
                        }
                    }
                    else
                    {
                        treeEditor.CloseEditors();
                    }
                }
                else
                {
                    HandleConnectionError();
                }
                finishCallback?.Invoke(success);
            });
        }
        
        /// <summary>
        /// The removal is local only and the rows are rebuilt afterwards. A node without a parent
        /// is a class and leaves the dictionary, and removing the last class closes the editors;
        /// any other node is detached from its parent's child list.
        /// </summary>
        public void RemoveNodeInTree(TreeObject node)
        {
            if (node.parent == null)
            {
                classesInTree.Remove(node.id);

                if(classesInTree.Count == 0)
                {
                    treeEditor.CloseEditors();
                }
            }
            else
            {
                node.parent.childList.Remove(node);
            }

            CreateTree();
        }
        
        public void ClearTree()
        {
            classesInTree.Clear();
            CreateTree();
        }

        /// <summary>
        /// Orders the child lists of a class, its modules and their topics by num_order, and syncs
        /// each node's isCollapsed with the flag map. The lessons' own child lists are not sorted.
        /// </summary>
        private ClassData SortNodesInClass(ClassData classNode)
        {
            InitializeCollapsedData(classNode);
            classNode.childList = classNode.childList.OrderBy(s => s.num_order).ToList();
            classNode.childList.ForEach((TreeObject module) =>
            {
                InitializeCollapsedData(module);
                module.childList = module.childList.OrderBy(s => s.num_order).ToList();
                module.childList.ForEach((TreeObject topic) =>
                {
                    InitializeCollapsedData(topic);
                    topic.childList = topic.childList.OrderBy(s => s.num_order).ToList();
                    topic.childList.ForEach((TreeObject lesson) =>
                    {
                        InitializeCollapsedData(lesson);
                    });
                });
            });
            
            return classNode;
        }

        /// <summary>
        /// An unseen id gets false, so its children stay out of the row list until toggled; a known
        /// id keeps its stored flag.
        /// </summary>
        private void InitializeCollapsedData(TreeObject node)
        {
            if(!collapsedNodesById.ContainsKey(node.id))
            {
                collapsedNodesById.Add(node.id, false);
            }
            node.isCollapsed = collapsedNodesById[node.id];
        }

        void SortAllNodes()
        {
            // The dictionary is rebuilt in num_order order before each level of children is
            // sorted.
            classesInTree = classesInTree.OrderBy(x => x.Value.num_order).ToDictionary(x => x.Key, x => x.Value);

            foreach (var classNodePair in classesInTree)
            {
                SortNodesInClass(classNodePair.Value);
            }
        }

        /// <summary>
        /// Rows come out depth first: each class, then its listed descendants, ending with a
        /// create-class button; an empty tree yields only that button. Example: a class flagged
        /// true with two childless modules flagged false gives class, module1, create-topic,
        /// module2, create-topic, create-module, create-class.
        /// </summary>
        public void CreateTree()
        {
            currentTreeNodesList.Clear();
            
            if (classesInTree.Count == 0)
            {
                currentTreeNodesList.Add(CreateNodeCreationButton(null));
            }
            else
            {
                SortAllNodes();
                foreach (TreeObject treeObject in classesInTree.Values.OrderBy(s => s.num_order))
                {
                    currentTreeNodesList.Add(CreateNodeEditionButton(treeObject));
                    CreateChildrenNodesInTree(treeObject);
                }
                currentTreeNodesList.Add(CreateNodeCreationButton(null));
            }
            studioScrollController.Load(currentTreeNodesList.Cast<ScrollObjectData>().ToList());
        }

        /// <summary>
        /// A childless node that can hold children gets a create button even when its flag is
        /// false. Its children and a trailing create button appear only when the flag is true. Each
        /// child visited here gets its parent link set, which RemoveNodeInTree and UpdateNodeOrder
        /// rely on.
        /// </summary>
        void CreateChildrenNodesInTree(TreeObject treeObject)
        {
            if (treeObject.childList.Count == 0 && treeObject.childNodeType != ClassNodeType.None)
            {
                currentTreeNodesList.Add(CreateNodeCreationButton(treeObject));
            }

            // The flag exists because CreateNodeEditionButton seeded it for this node just before
            // this call.
            if(collapsedNodesById[treeObject.id])
            {
                for (int i = 0; i < treeObject.childList.Count; i++)
                {
                    TreeObject child = treeObject.childList[i];
                    child.parent = treeObject;
                    currentTreeNodesList.Add(CreateNodeEditionButton(child));
                    CreateChildrenNodesInTree(child);
                }
            
                if (treeObject.childList.Count > 0 && treeObject.childNodeType != ClassNodeType.None)
                {
                    currentTreeNodesList.Add(CreateNodeCreationButton(treeObject));
                }
            }
        }

        /// <summary>
        /// Seeds the flag, then builds the row and also stores it on the node. Selecting the row
        /// records the node as the selected and working node and opens its editor. CollapseToggle
        /// stores the new flag and rebuilds all rows, and Moved starts a reorder.
        /// </summary>
        TreeScrollButtonData CreateNodeEditionButton(TreeObject treeObject)
        {
            InitializeCollapsedData(treeObject);
            treeObject.buttonData = new TreeScrollButtonData
            {
                Data = treeObject,
                ItemReference = buttonTree,
                ElementHeight = buttonTree.GetComponent<LayoutElement>().preferredHeight,
                OnSelected = obj =>
                {
                    currentSelectedNodeId = treeObject.id;
                    workingTreeNode = treeObject;
                    treeEditor.OpenEditor(treeObject);
                },
                OnCustomAction = (action, value) =>
                {
                    if (action == "CollapseToggle")
                    {
                        // The value is cast to bool, so the button must send a boolean with this
                        // action.
                        collapsedNodesById[treeObject.id] = (bool)value;
                        
                        CreateTree();
                    }
                    else if (action == "Moved")
                    {
                        UpdateNodeOrder(treeObject);
                    }
                },
                isCreateButton = false,
                text = treeObject.title,
                nodeType = treeObject.nodeType,
                isCollapsed = collapsedNodesById[treeObject.id],
                isGreyedOut = treeObject.IsInactiveInHierarchy(),
                isSelected = treeObject.id == currentSelectedNodeId
            };
            return treeObject.buttonData;
        }
        
        /// <summary>
        /// The placeholder node is built when the rows are built, so its num_order comes from the
        /// sibling count at that time. Selecting it sends it to the server, which reloads the tree.
        /// On success the parent's flag is set to true and the editor opens.
        /// </summary>
        TreeScrollButtonData CreateNodeCreationButton(TreeObject parentData)
        {
            TreeObject newNode = CreateEmptyNodeBasedOnParent(parentData);
            newNode.buttonData = new TreeScrollButtonData
            {
                Data = newNode,
                ItemReference =  buttonTree,
                ElementHeight = buttonTree.GetComponent<LayoutElement>().preferredHeight,
                OnSelected = (obj) => 
                {           
                    SendNewDataToServer(newNode, success =>
                    {
                        // SendNewDataToServer sets Waiting but never clears it, so it is cleared
                        // here in both outcomes.
                        Commerce.Instance.Waiting = false;
                        if (success)
                        {
                            if (newNode.parent != null)
                            {
                                ChangeCollapsedState(newNode.parent, true);
                            }
                            // The id is set only while CreateTree runs, so the new node's row is
                            // drawn as selected; then it is cleared.
                            currentSelectedNodeId = newNode.id;
                            CreateTree();
                            currentSelectedNodeId = "";
                            // The editor gets the node as the reloaded tree holds it, not the copy sent.
                            treeEditor.OpenEditor((TreeObject)currentTreeNodesList
                                .First(b => !b.isCreateButton && ((TreeObject)b.Data).id == newNode.id).Data);
                        }
                    }, true);
                },
                isCreateButton = true,
                text = newNode.nodeType.ToString(),
                nodeType = newNode.nodeType,
                isGreyedOut = false
            };
            return newNode.buttonData;
        }

        /// <summary>
        /// Adds or overwrites the flag and mirrors it on the node; the rows change only on the next
        /// CreateTree.
        /// </summary>
        public void ChangeCollapsedState(TreeObject node, bool collapsed)
        {
            if(!collapsedNodesById.ContainsKey(node.id))
            {
                collapsedNodesById.Add(node.id, collapsed);
            }
            else
            {
                collapsedNodesById[node.id] = collapsed;
            }

            node.isCollapsed = collapsed;
        }

        /// <summary>
        /// On success with reloadTree, the callback waits for the redownload. Otherwise it fires as
        /// soon as the request answers. Either way it receives the request's success, not the
        /// reload's.
        /// </summary>
        public void SendNewDataToServer(TreeObject newTreeObject, Action<bool> finishCallback = null, bool reloadTree = true)
        {
            Commerce.Instance.Waiting = true;
            classRequestsManager.EnqueueRequest(new NewClassNodeRequest(newTreeObject, classRequestsManager), sucess =>
            {            
                if (sucess && reloadTree)
                    RedownloadTree(p_reloadSuccess =>
                    {
                        finishCallback?.Invoke(sucess);
                    });
                else
                    finishCallback?.Invoke(sucess);
            });
        }
        
        /// <summary>
        /// The moved node already carries its new num_order, with the old one in prev_num_order.
        /// Siblings between the two are shifted by one, all siblings are renumbered from 1, and
        /// each is sent as an update request. For a class the siblings are all classes.
        /// </summary>
        public void UpdateNodeOrder(TreeObject updatedNode, Action finishCallback = null)
        {
            Commerce.Instance.Waiting = true;

            treeEditor.UpdateCurrentFieldOrder();
            
            if (updatedNode.parent == null)
            {
                NodesForUpdateChanged(classesInTree.Values.Cast<TreeObject>().ToList());
                return;
            }

            // With no siblings to renumber, Waiting clears and the callback fires without any
            // request.
            if (updatedNode.parent.childList.Count == 0)
            {
                Commerce.Instance.Waiting = false;
                finishCallback?.Invoke();
                return;
            }
            
            NodesForUpdateChanged(updatedNode.parent.childList);

            void NodesForUpdateChanged(List<TreeObject> nodesToSort)
            {
                Debug.Log("### Update Node Prev Num Order " + updatedNode.prev_num_order + " new num order " + updatedNode.num_order);
                // Finds the sibling that now shares the moved node's num_order. If none does, i
                // ends at Count and no sibling is shifted.
                int i = 0;
                for (; i < nodesToSort.Count; i++)
                {
                    if(nodesToSort[i].id != updatedNode.id && nodesToSort[i].num_order == updatedNode.num_order)
                        break;
                }
                
                // Moving up shifts each sibling from the match onward by +1 until the moved node
                // is reached. Example: A1 B2 C3 D4 with D moved from 4 to 2 finds B, makes B3 and
                // C4, and stops at D. Moving down shifts by -1 in the same way.
                if(updatedNode.prev_num_order > updatedNode.num_order)
                {
                    for (; i < nodesToSort.Count; i++)
                    {
                        if(nodesToSort[i].id == updatedNode.id)
                            break; 
                        nodesToSort[i].num_order++;
                    }
                }
                else
                {
                    for (; i < nodesToSort.Count; i++)
                    {
                        if(nodesToSort[i].id == updatedNode.id)
                            break; 
                        nodesToSort[i].num_order--;
                    }
                }
                
                // OrderBy is stable, so nodes sharing a num_order keep their list order.
                nodesToSort = nodesToSort.OrderBy(t => t.num_order).ToList();
                
                int reorderedCount = 0;
            
                // Renumbering 1..n removes gaps and ties, and every sibling gets its own update
                // request.
                for (int i2 = 0; i2 < nodesToSort.Count; i2++)
                {
                    nodesToSort[i2].num_order = (i2 + 1);
                    
                   classRequestsManager.EnqueueRequest(new UpdateClassRequest(nodesToSort[i2], classRequestsManager), 
                   sucess => {
                        reorderedCount++;
                        if (reorderedCount == nodesToSort.Count)
                        {
                            Commerce.Instance.Waiting = false;
                            RedownloadTree(downloadSucess =>
                            {
                                finishCallback?.Invoke();
                            });
                        };
                    });
                }
            }
        }

        /// <summary>
        /// With no parent, the new class is inactive, has a fresh GUID id, and takes num_order one
        /// past the class count. Otherwise the node type follows the parent's childNodeType, and
        /// the node is inactive, linked to its parent, and ordered after the existing children; for
        /// example, a parent with three children gives num_order 4. Child nodes get no id here.
        /// </summary>
        public TreeObject CreateEmptyNodeBasedOnParent(TreeObject parentObject)
        {
            if (parentObject == null) //creating a new class
            {
                var newClass = new ClassData
                {
                    title = $"{ClassNodeType.Class} - {DateTime.Now:yy-MM-dd(HH:mm:ss)}",
                    flg_active = false,
                    id = Guid.NewGuid().ToString(),
                    num_order = classesInTree.Count + 1
                };
                return newClass;
            }
            
            TreeObject newObj = null;
            
            switch (parentObject.childNodeType)
            {
                case ClassNodeType.Module: //creating a new Module inside a class
                    newObj = new ModuleData();
                    break;
                case ClassNodeType.Topic: //creating a new Topic inside a module
                    newObj = new TopicData();
                    break;
                case ClassNodeType.Lesson: //creating a new Lesson inside a Topic
                    newObj = new LessonData();
                    break;
            }
            
            newObj.title = $"{newObj.nodeType} - {DateTime.Now:yy-MM-dd(HH:mm:ss)}";
            newObj.flg_active = false;
            newObj.parent = parentObject;
            newObj.num_order = parentObject.childList.Count + 1;

            return newObj;
        }
    }
}
