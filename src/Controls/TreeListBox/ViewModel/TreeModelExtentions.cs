/*
 * Extension methods that build derived tree models and walk existing ones. The builders wrap a
 * model in a filtering, mapping, concatenating, shifting, flattening, root-replacing or sorting
 * view, and each view is a separate type constructed here from the given arguments. The walkers
 * read only Roots and GetChildren. Depth-first and breadth-first sequences are produced lazily,
 * and the sums and ForEach are built on the depth-first order. The searches share a recursive
 * pre-order helper that leaves the path from a root to the match on a stack.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.Core;
using NorveVia.UI.Core;
using NorveVia.UI.Framework.Guards;

namespace NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.ViewModel {
    public static class TreeModelExtentions {
        public static TreeModelWhereProjection<T> Where<T>(this ITreeModel treeModel,Predicate<T> predicate)
        where T : class {
            // Without property names, the projection receives an empty list.
            return Where(treeModel,predicate,Enumerable.Empty<string>());
        }

        public static TreeModelWhereProjection<T> Where<T>(this ITreeModel treeModel,Predicate<T> predicate,string predicatePropertyName)
        where T : class {
            // A single property name is wrapped in a one-element array.
            return new TreeModelWhereProjection<T>(treeModel,predicate,new[] {predicatePropertyName});
        }

        public static TreeModelWhereProjection<T> Where<T>(this ITreeModel treeModel,Predicate<T> predicate,IEnumerable<string> predicatePropertyNames)
        where T : class {
            return new TreeModelWhereProjection<T>(treeModel,predicate,predicatePropertyNames);
        }

        public static ITreeModel SelectWhere<T>(this ITreeModel treeModel,Func<T,T> selector,Predicate<T> predicate,string predicatePropertyName)
        where T : class {
            // The filter is built first, and the selector is applied over the filtered model.
            return treeModel.Where(predicate,predicatePropertyName).Select(selector);
        }

        public static ITreeModel SelectWhere<TSource,TResult>(this ITreeModel treeModel,Func<TSource,TResult> selector,Predicate<TSource> predicate)
        where TSource : class
        where TResult : class {
            return treeModel.Where(predicate).Select(selector);
        }

        public static ITreeModel Select<TSource,TResult>(this ITreeModel treeModel,Func<TSource,TResult> selector)
        where TSource : class
        where TResult : class {
            return new TreeModelSelectProjection<TSource,TResult>(treeModel,selector);
        }

        public static ITreeModel Concat(this ITreeModel treeModel,ITreeModel otherTreeModel) {
            Guard.ArgumentIsNotNull(treeModel);
            Guard.ArgumentIsNotNull(otherTreeModel);

            // A node object shared by both models makes TreeModelConcatenation throw while
            // registering.
            return new TreeModelConcatenation(new[] {treeModel,otherTreeModel});
        }

        public static ITreeModel ShiftUp(this ITreeModel treeModel) {
            return new TreeModelShiftUp(treeModel);
        }

        public static ITreeModel ShiftDown(this ITreeModel treeModel, INotifyPropertyChanged treeModelRoot) {
            return new TreeModelShiftDown(treeModel, treeModelRoot);
        }

        public static TreeModelFlatProjection<T> Flatten<T>(this ITreeModel treeModel)
        where T : class {
            return new TreeModelFlatProjection<T>(treeModel);
        }

        public static IEnumerable GetTerminalNodeObservableCollection(this ITreeModel treeModel) {
            // Flattens the whole tree and keeps only the nodes whose GetChildren yields nothing,
            // that is, the leaves; the predicate calls back into treeModel for each item.
            return new CollectionWhereProjection<object>(treeModel.Flatten<object>(),
                item => !treeModel.GetChildren(item).Cast<object>().Any());
        }

        public static ITreeModel GetTerminalNodeTreeModel(this ITreeModel treeModel) {
            return new EnumerableToTreeModelAdapter(treeModel.GetTerminalNodeObservableCollection());
        }

        public static ITreeModel SetRoots(this ITreeModel treeModel,IEnumerable roots) {
            return new TreeModelRootsSetter(treeModel,roots);
        }

        public static T FirstOrDefault<T>(this ITreeModel treeModel,Predicate<T> predicate)
        where T : class {
            Guard.ArgumentIsNotNull(treeModel);
            Guard.ArgumentIsNotNull(predicate);

            var stack=new Stack<T>();
            // On success the stack holds the path from a root to the match, with the match on top,
            // so Peek returns the found node; otherwise the result is default(T), which is null.
            return treeModel.Search(treeModel.Roots.Cast<T>(),predicate,stack)
                ? stack.Peek()
                : default(T);
        }

        public static bool Search<T>(this ITreeModel treeModel,T node,out Stack<T> pathToRoot)
        where T : class {
            Guard.ArgumentIsNotNull(treeModel);
            Guard.ArgumentIsNotNull(node);

            pathToRoot=new Stack<T>();
            // T is constrained to class, so == compares references: the node must be the same
            // instance, not merely an equal one.
            return treeModel.Search(treeModel.Roots.Cast<T>(),root => root==node,pathToRoot);
        }

        public static IEnumerable<T> GetPathToRootFrom<T>(this ITreeModel treeModel,T node)
        where T : class {
            Stack<T> pathToRoot;
            // The result is ignored: when the node is not found, every pushed node has been popped
            // again and the path is empty.
            treeModel.Search(node,out pathToRoot);

            // A Stack enumerates from its top, so the sequence starts at the node and ends at its
            // root; for root A, child B and grandchild C, searching C yields C, B, A.
            return pathToRoot;
        }

        public static IEnumerable<T> GetPathFromRootTo<T>(this ITreeModel treeModel,T node)
        where T : class {
            // Reversing the path gives A, B, C in that example.
            return treeModel.GetPathToRootFrom(node).Reverse();
        }

        public static IEnumerable<T> ToEnumerableAtDepthFirst<T>(this ITreeModel treeModel) {
            Guard.ArgumentIsNotNull(treeModel);

            return treeModel.ToEnumerableAtDepthFirst<T>(treeModel.Roots);
        }

        public static IEnumerable<T> ToEnumerableAtDepthFirst<T>(this ITreeModel treeModel,T root) {
            Guard.ArgumentIsNotNull(treeModel);

            return treeModel.ToEnumerableAtDepthFirst<T>(new[] { root });
        }

        static IEnumerable<T> ToEnumerableAtDepthFirst<T>(this ITreeModel treeModel,IEnumerable roots) {
            Guard.ArgumentIsNotNull(treeModel);

            // Roots are pushed in reverse so the first root is popped first, and children are
            // pushed reversed as well, giving pre-order left to right; for roots R1 and R2, where
            // R1 has children a and b, the order is R1, a, b, R2.
            var stack=new Stack<T>(roots.Cast<T>().Reverse());
            while(stack.Any()) {
                var item=stack.Pop();
                yield return item;

                // Children are read from the model only when enumeration reaches their parent.
                foreach(var child in treeModel.GetChildren(item).Cast<T>().Reverse()) {
                    stack.Push(child);
                }
            }
        }

        public static IEnumerable<T> ToEnumerableAtBreadthFirst<T>(this ITreeModel treeModel) {
            return treeModel.ToEnumerableAtBreadthFirst<T>(treeModel.Roots);
        }

        public static IEnumerable<T> ToEnumerableAtBreadthFirst<T>(this ITreeModel treeModel,IEnumerable roots) {
            // These guards sit inside an iterator, so they run on the first enumeration, not at
            // the call.
            Guard.ArgumentIsNotNull(treeModel);
            Guard.ArgumentIsNotNull(roots);

            // The FIFO queue gives level order: all roots first, then all of their children in
            // order, and so on.
            var queue=new Queue<T>(roots.Cast<T>());
            while(queue.Any()) {
                var item=queue.Dequeue();
                yield return item;

                foreach(var child in treeModel.GetChildren(item).Cast<T>()) {
                    queue.Enqueue(child);
                }
            }
        }

        public static void ForEachAsDepthFirst<T>(this ITreeModel treeModel,Action<T> action)
        where T : class {
            Guard.ArgumentIsNotNull(treeModel);
            Guard.ArgumentIsNotNull(action);

            foreach(var item in treeModel.ToEnumerableAtDepthFirst<T>()) {
                action(item);
            }
        }

        public static double Sum<T>(this ITreeModel treeModel,Func<T,double> selector)
        where T : class {
            Guard.ArgumentIsNotNull(treeModel);
            Guard.ArgumentIsNotNull(selector);

            // An empty tree gives 0; the lambda adds to the captured local as the depth-first walk
            // visits each node.
            var sum=0.0;
            treeModel.ForEachAsDepthFirst<T>(t => sum+=selector(t));
            return sum;
        }

        public static long Sum<T>(this ITreeModel treeModel,Func<T,long> selector)
        where T : class {
            Guard.ArgumentIsNotNull(treeModel);
            Guard.ArgumentIsNotNull(selector);

            var sum=0L;
            treeModel.ForEachAsDepthFirst<T>(t => sum+=selector(t));
            return sum;
        }

        public static SortedTreeModel Sort(this ITreeModel treeModel,IContextDependentComparer<SortOptions> contextDependentComparer) {
            // Uses default SortOptions.
            return Sort(treeModel,contextDependentComparer,new SortOptions());
        }

        public static SortedTreeModel Sort(this ITreeModel treeModel,IContextDependentComparer<SortOptions> contextDependentComparer,SortOptions sortOptions) {
            Guard.ArgumentIsNotNull(treeModel);
            Guard.ArgumentIsNotNull(contextDependentComparer);

            var sortedTreeModel=new SortedTreeModel(treeModel,contextDependentComparer);
            // The model is sorted once here, before it is returned.
            sortedTreeModel.Sort(sortOptions);

            return sortedTreeModel;
        }

        /// <summary>
        /// Pre-order search: each node is pushed before it is tested and its subtree is searched
        /// recursively. A node is popped only when neither it nor its subtree matched, so on true
        /// the stack holds exactly the root-to-match path. Recursion depth grows with tree depth.
        /// </summary>
        static bool Search<T>(this ITreeModel treeModel,IEnumerable<T> children,Predicate<T> predicate,Stack<T> pathToRoot)
        where T : class {
            Guard.ArgumentIsNotNull(treeModel);
            Guard.ArgumentIsNotNull(predicate);

            foreach(var child in children) {
                pathToRoot.Push(child);

                if(predicate(child)) {
                    return true;
                }

                var grandChildren = treeModel.GetChildren(child).Cast<T>();
                if(treeModel.Search(grandChildren,predicate,pathToRoot)) {
                    return true;
                }

                // Backtrack, because this child and its subtree held no match.
                pathToRoot.Pop();
            }

            return false;
        }
    }
}
