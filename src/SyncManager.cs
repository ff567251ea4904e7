/*
 * Keeps a static, per-kind graph of links between objects and pushes a value from one
 * ILanralinSyncable to the objects reachable from it. A kind must be registered with
 * AddSyncSupportKind before DoSync or the GetSync lookups use it. AddSync, RemoveSync and
 * ClearSync edit the graph, and bidir adds or removes the reverse edge as well; the removals tell
 * affected objects through NotifyUpdate("Removed"). DoSync walks the graph with GetAllSync and
 * sets each reached object at most once per pass, queueing calls made during a pass and clearing
 * its visited sets when the pass ends. ReSyncMe pulls a value into one object from a linked
 * source.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Solvelin.Ace.UI
{
    using Lanralin;

    /// <summary>
    /// 数据关联与同步管理类
    /// </summary>
    public static class SyncManager
    {
        // 受支持(受管理)的关联同步关系名称
        private static HashSet<string> syncSupportKind = new HashSet<string>();

        // 关联同步关系数据结构：kind-to-(src-to-list(dest))
        private static Dictionary<string, Dictionary<object, HashSet<object>>> syncDict = new Dictionary<string, Dictionary<object, HashSet<object>>>();

        // 已完成传递的关联对象集合
        private static Dictionary<string, HashSet<ILanralinSyncable>> SyncVisited = new Dictionary<string, HashSet<ILanralinSyncable>>();
        // 待传递(同步)的对象队列
        private static Queue<Tuple<string, ILanralinSyncable>> SyncTodo = new Queue<Tuple<string, ILanralinSyncable>>();

        // 同步锁对象
        private static Object m_LockObj = new Object();
        // 同步进行中标识 - 防止递归和自毁
        private static volatile bool m_InSync = false;

        /// <summary>
        /// 根据传入的kind名称，创建支持该种关联关系的相关结构数据。
        /// 在进行任何关联同步处理前，必须先求追本方法创建需要维护的数据结构
        /// </summary>
        /// <param name="kind">需支持的关联关系名称</param>
        public static void AddSyncSupportKind(string kind)
        {
            // Must run once per kind before DoSync or the GetSync lookups use it: the HashSet
            // ignores a repeat, but Dictionary.Add on the next line throws ArgumentException for a
            // kind already registered.
            SyncManager.syncSupportKind.Add(kind);
            SyncManager.SyncVisited.Add(kind, new HashSet<ILanralinSyncable>());
        }

        /// <summary>
        /// 向'一对多'关联关系数据集合中添加一条源(src)目标(dest)对应关系，
        /// 并根据bidir参数的设置决定是否自动向'多对一'关联关系数据集合中添加对应的动态关联关系
        /// </summary>
        /// <param name="kind">关联关系类型(名称)</param>
        /// <param name="src">关系数据集中data属性值的数据源</param>
        /// <param name="dest">关联关系数据集中data属性值的数据目标</param>
        /// <param name="bidir">根据bidir参数的设置决定是否自动向”多对一“关联关系数据集合中添加对应的动态关联关系</param>
        public static void AddSync(string kind, object src, object dest, bool bidir = true)
        {
            // AddSync does not check registration; it creates the per-kind map and the source's
            // destination set on first use.
            if (!SyncManager.syncDict.ContainsKey(kind))
            {
                SyncManager.syncDict.Add(kind, new Dictionary<object, HashSet<object>>());
            }
            if (!SyncManager.syncDict[kind].ContainsKey(src))
            {
                SyncManager.syncDict[kind].Add(src, new HashSet<object>());
            }
            // A duplicate link is ignored by the HashSet. With bidir the call repeats once with
            // src and dest swapped and bidir false, so AddSync(k, A, B) leaves A -> {B} and B ->
            // {A} and recurses no further.
            SyncManager.syncDict[kind][src].Add(dest);
            if (bidir == true)
            {
                SyncManager.AddSync(kind, dest, src, false);
            }
        }

        /// <summary>
        /// 根据传入的源(src)目标(dest)对象，从关系关系数据集合中删除对应规则，
        /// 同时根据bidir参数的设置决定是否删除对应的双向关键关系
        /// </summary>
        /// <param name="kind">关联关系类型(名称)</param>
        /// <param name="src">关系数据集中data属性值的数据源</param>
        /// <param name="dest">关联关系数据集中data属性值的数据目标</param>
        /// <param name="bidir">根据bidir参数的设置决定是否删除双向关键关系</param>
        public static void RemoveSync(string kind, object src, object dest, bool bidir = true)
        {
            // An unknown kind, or a source with no entry, returns quietly without notifying anyone
            // or touching the reverse edge.
            if (!SyncManager.syncDict.ContainsKey(kind))
            {
                return;
            }
            if (!SyncManager.syncDict[kind].ContainsKey(src))
            {
                return;
            }
            // 保存本次删除关联关系将受影响的ILanralinSyncable对象，并用于更换删除操作后将立即进行重排序
            HashSet<ILanralinSyncable> needRefreshControl = new HashSet<ILanralinSyncable>();
            ILanralinSyncable syncableSrc = src as ILanralinSyncable;
            if (syncableSrc != null)
            {
                needRefreshControl.Add(syncableSrc);
            }
            ILanralinSyncable syncableDest = dest as ILanralinSyncable;
            if (syncableDest != null)
            {
                needRefreshControl.Add(syncableDest);
                // 查找关系对象能关联到的对象集合
                var sclist = SyncManager.GetAllSync(kind, syncableDest);
                foreach (var item in sclist)
                {
                    needRefreshControl.Add(item);
                }
            }

            // The source keeps its key even if its set becomes empty; only ClearSync with bidir
            // prunes keys whose sets become empty.
            SyncManager.syncDict[kind][src].Remove(dest);

            // 执行控件重排序动作
            foreach (ILanralinSyncable item in needRefreshControl)
            {
				item.NotifyUpdate("Removed");
			}

            // The reverse pass computes and notifies its own set, so with bidir the affected
            // objects can receive NotifyUpdate twice.
            if (bidir == true)
            {
                SyncManager.RemoveSync(kind, dest, src, false);
            }
        }

        // donotify = false时用于Article销毁时不做回调
        public static void ClearSync(string kind, object src, bool bidir = true, bool donotify = true)
        {
            if (!syncDict.ContainsKey(kind))
            {
                return;
            }

            // 保存将发生重新排序的Mzi控件，在完成清空动作后进行排序操作
            HashSet<ILanralinSyncable> needRefresh = new HashSet<ILanralinSyncable>();

            // Reach from src is collected before its links are dropped; with donotify false the
            // set stays empty, so nothing is notified.
            if (syncDict[kind].ContainsKey(src))
            {
                ILanralinSyncable srcSync = src as ILanralinSyncable;
                if (srcSync != null)
                {
                    if (donotify == true)
                    {
                        needRefresh = GetAllSync(kind, srcSync);
                    }
                }
                syncDict[kind].Remove(src);
            }
            if (bidir == true)
            {
                // 保存迭代syncDict[kind]时发现的可用于去除关联关系的项，避免触发循环依赖异常
                List<object> needClear = new List<object>();
                // Removing src from a value set is allowed during enumeration because the
                // dictionary itself is unchanged; a key is pruned once its set is empty.
                foreach (KeyValuePair<object, HashSet<object>> pair in syncDict[kind])
                {
                    object key = pair.Key;
                    HashSet<object> linked = pair.Value;
                    ILanralinSyncable ias = key as ILanralinSyncable;
                    if (ias != null)
                    {
                        if (donotify == true)
                        {
                            HashSet<ILanralinSyncable> allSync = GetAllSync(kind, ias);
                            // A key is notified if src was reachable from it, which is checked
                            // before src is removed from that key's own set.
                            if (allSync.Contains<object>(src))
                            {
                                needRefresh.Add(ias);
                            }
                        }
                    }

                    linked.Remove(src);
                    if (linked.Count == 0)
                    {
                        needClear.Add(key);
                    }
                }
                foreach (object key in needClear)
                {
                    syncDict[kind].Remove(key);
                }
            }
            // 执行控件删除单项操作后，需要重新排序的控件刷新动作
            foreach (ILanralinSyncable item in needRefresh)
            {
                item.NotifyUpdate("Removed");
            }
        }

        public static void ReSyncMe(string kind, ILanralinSyncable me)
        {
            if (!syncDict.ContainsKey(kind))
            {
                return;
            }

            // The article kind is matched case-insensitively; for it, a source qualifies only when
            // SyncToArticle and IsSyncable are both true, since && binds tighter than || below.
            bool bIsArticleSync = string.Compare(kind, AceBase.ArticleSyncName, true) == 0;

            // The first other key whose reach includes me and that passes that test supplies the
            // value and ends the search, so which source wins follows the dictionary's key order;
            // if none qualifies, me is left unchanged.
            foreach (object c in syncDict[kind].Keys)
            {
                ILanralinSyncable ias = c as ILanralinSyncable;
                if (ias != null && ias != me)
                {
                    var allSync = GetAllSync(kind, ias);
                    if (allSync.Contains(me))
                    {
						object syncValue = ias.GetSyncValue(kind);
						if (!bIsArticleSync || ias.SyncToArticle && ias.IsSyncable)
						{
							me.SetSyncValue(kind, syncValue);
							break;
						}
                    }
                }
            }
        }

        public static void ReSyncMe(ILanralinSyncable src)
        {
            // Only registered kinds are covered; links added with AddSync under an unregistered
            // kind are skipped here.
            foreach (string text in syncSupportKind)
            {
                SyncManager.ReSyncMe(text, src);
            }
        }

        /// <summary>
        /// Returns only direct destinations. When src has an entry, the internal set itself is
        /// returned, so changes to it alter the graph; otherwise a new empty set comes back. Throws
        /// for an unregistered kind.
        /// </summary>
        public static HashSet<object> GetSyncDestinations(ILanralinSyncable src, string kind)
        {
            if (!syncSupportKind.Contains(kind))
                throw new AceException("bad sync kind: " + kind);
            HashSet<object> result = new HashSet<object>();
            if (!syncDict.ContainsKey(kind))
                return result;
            // src与dest已经建立维护对应关系
            HashSet<object> oret;
            if (syncDict[kind].TryGetValue(src, out oret))
            {
                return oret;
            }
            return result;
        }

        /// <summary>
        /// Scans every key and collects those whose set directly holds dest, compared by reference;
        /// sources further up the chain are not included, and the cost grows with the total number
        /// of links.
        /// </summary>
        public static HashSet<object> GetSyncSources(ILanralinSyncable dest, string kind)
        {
            if (!syncSupportKind.Contains(kind))
                throw new AceException("bad syn kind: " + kind);
            HashSet<object> result = new HashSet<object>();
            if (!syncDict.ContainsKey(kind))
                return result;
            foreach (KeyValuePair<object, HashSet<object>> pair in syncDict[kind])
            {
                object key = pair.Key;
                HashSet<object> linked = pair.Value;
                foreach (object obj in linked)
                {
                    if (obj == dest)
                    {
                        result.Add(key);
                        break;
                    }
                }
            }
            return result;
        }

        // 获取kind关系能关联到的所有对象
        private static HashSet<ILanralinSyncable> GetAllSync(string kind, ILanralinSyncable src)
        {
            // Breadth-first walk, level by level, over the pending and visited sets. Seeding
            // visited with src keeps src out of the result even in a cycle, and objects that are
            // not ILanralinSyncable are followed but not returned: A -> {B}, B -> {A, x}, x -> {C}
            // gives {B, C}.
            HashSet<ILanralinSyncable> result = new HashSet<ILanralinSyncable>();
            if (!syncDict.ContainsKey(kind))
                return result;
            HashSet<object> direct;
            if (!syncDict[kind].TryGetValue(src, out direct))
                return result;

            HashSet<object> pending = new HashSet<object>(direct);
            HashSet<object> visited = new HashSet<object>();
            visited.Add(src);
            while (pending.Count > 0)
            {
                HashSet<object> current = new HashSet<object>(pending);
                // 清空副本操作源，准备重新接受
                pending.Clear();
                foreach (object obj in current)
                {
                    if (!visited.Contains(obj))
                    {
                        if (obj is ILanralinSyncable)
                        {
                            result.Add(obj as ILanralinSyncable);
                        }
                        visited.Add(obj);
                        HashSet<object> linked = new HashSet<object>();
                        // 底层循环迭代: src(dest1,dest2) -> dest1(dest3,dest4) -> dest2(dest5,dest6)
                        if (syncDict[kind].TryGetValue(obj, out linked))
                        {
                            foreach (object obj2 in linked)
                            {
                                pending.Add(obj2);
                            }
                        }
                    }
                }
            } // while (pending.Count > 0)
            return result;
        }

        /// <summary>
        /// 从指定的控件(src0)开始，向目标控件完成指定名称(kind0)的关联属性值同步方法调用
        /// </summary>
        /// <param name="src0">执行关联传递流程的起始控件</param>
        /// <param name="kind0">关联属性名称</param>
        public static void DoSync(ILanralinSyncable src0, string kind0)
        {
            if (!syncSupportKind.Contains(kind0))
                throw new AceException("bad sync kind: " + kind0);
            // 因调用DoSync方法产生的调用树以最初调用节点对象'src0'为叶子，需要判断该节点是否已经完成过关联处理操作
            lock (SyncManager.m_LockObj)
            {
                // A call for a control already updated in the current pass returns without
                // queueing it again.
                if (SyncManager.SyncVisited[kind0].Contains(src0))
                {
                    return;
                }
                SyncManager.SyncTodo.Enqueue(Tuple.Create(kind0, src0));
            }
            // 对”向下深入调用DoSync()函数“进行判断，调用队列中存在两个及以上对象都需要做“关联传递”操作是，从第二个元素开始直接返回
            if (SyncManager.SyncTodo.Count > 1)
            {
                return;
            }
            try
            {
                while (SyncManager.SyncTodo.Count > 0)
                {
                    // 判断指定线程上下文环境cpu执行指令集是否存在正在进行"关联传递"
                    if (m_InSync)
                        throw new AceException("illegal recursion in DoSync()");
                    m_InSync = true;

                    // 取出队列中的第1个元素进行"关联传递"处理
                    string kind;
                    ILanralinSyncable syncable;
                    bool visited;
                    lock (SyncManager.m_LockObj)
                    {
                        Tuple<string, ILanralinSyncable> tuple = SyncManager.SyncTodo.Peek();
                        kind = tuple.Item1;
                        syncable = tuple.Item2;
                        visited = SyncManager.SyncVisited[kind].Contains(syncable);
                    }
                    if (!visited)
                    {
                        // 获取指定源控件能关联到的所有控件对象
                        HashSet<ILanralinSyncable> allSync = SyncManager.GetAllSync(kind, syncable);
                        bool nothingLeft;
                        lock (SyncManager.m_LockObj)
                        {
                            // 从查找到的可关联控件集合中过滤已进行关联处理的控件对象
                            allSync.ExceptWith(SyncManager.SyncVisited[kind]);
                            // 本身不能关联到任何控件 or 可关联的控件已全部处理过，开启处理下一个控件的关联过程
                            nothingLeft = allSync.Count == 0;
                            // Targets are marked visited before any value is set, so a nested
                            // DoSync for one of them returns at once. Example: with A-B-C linked
                            // both ways, DoSync(A) sets B and C; if that queues A again, A's later
                            // turn finds B and C visited and does nothing.
                            if (!nothingLeft)
                            {
                                // 将过滤剩下的需要进行关联处理的控件集合全部追加到已访问队列中
                                SyncManager.SyncVisited[kind].UnionWith(allSync);
                            }
                        }
                        if (!nothingLeft)
                        {
                            // The value is read once and shared by all targets; a null value sets
                            // nothing, yet the targets stay marked visited for the rest of the
                            // pass.
                            object syncValue = syncable.GetSyncValue(kind);
                            if (syncValue != null)
                            {
                                foreach (ILanralinSyncable ias in allSync)
                                {
                                    try
                                    {
                                        // A failure in one target is logged and the loop
                                        // continues, so the remaining targets still get the value.
                                        ias.SetSyncValue(kind, syncValue);
                                    }
                                    catch (Exception ex)
                                    {
                                        Logger.WriteException(ex, string.Format("failed to sync control {0} to kind {1} val {2}", ias.GetType().Name, kind, syncValue));
                                    }
                                }
                            }
                        }
                    }

                    lock (SyncManager.m_LockObj)
                    {
                        // The item is dequeued only after it is processed, which keeps the count
                        // at one or more during processing and sends nested calls back at the
                        // earlier return.
                        SyncManager.SyncTodo.Dequeue();
                    }
                    // 关联循环的"终止条件"和所有循环依赖解决后的"状态还原"过程
                    m_InSync = false;
                } // while (SyncManager.SyncTodo.Count > 0)
            }
            finally
            {
                lock (m_LockObj)
                {
                    // Visited sets are cleared only after the queue drains or a pass throws. Nested
                    // calls returned early and never get here, so one pass never revisits a control.
                    SyncManager.SyncTodo.Clear();
                    m_InSync = false;
                    // The visited sets of every registered kind are cleared, not just those of the
                    // kinds synced in this pass.
                    foreach (string supportedKind in SyncManager.syncSupportKind)
                    {
                        SyncManager.SyncVisited[supportedKind].Clear();
                    }
                }
            }

        } // func void DoSync()
    }
}
