using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEditor;
using System.Xml.Serialization;
using System.Reflection;
using UnityEditorInternal;
using GameDraw;

namespace GameDrawEditor
{
    public class GeneralUtilities 
    {
        /// <summary>
        /// Reaches the editor's internal LogEntries.Clear by reflection, as it is not public API;
        /// an editor that renames it makes this throw.
        /// </summary>
        public static void ClearLog()
        {
            Assembly assembly = Assembly.GetAssembly(typeof(UnityEditorInternal.Macros));
            Type type = assembly.GetType("UnityEditorInternal.LogEntries");
            MethodInfo method = type.GetMethod("Clear");
            object o = new object();
            method.Invoke(o, null);
        }

        /// <summary>
        /// Writes the names of the members of LogEntries to the log and clears nothing.
        /// </summary>
        public static void ClearLast()
        {
            Assembly assembly = Assembly.GetAssembly(typeof(UnityEditorInternal.Macros));
            Type type = assembly.GetType("UnityEditorInternal.LogEntries");
            MemberInfo[] members = type.GetMembers();
            foreach (MemberInfo member in members)
            {
                Debug.Log(member.Name);
            }
        }

        /// <summary>
        /// Returns whether an event handler is registered
        /// </summary>
        public static bool IsEventHandlerRegistered(Delegate prospectiveHandler, Delegate handler)
        {
            if (handler != null)
            {
                // Compares the method and target of each entry of a multicast delegate, so a method
                // group of another delegate type still matches; a null handler means nothing is registered.
                foreach (Delegate existingHandler in handler.GetInvocationList())
                {
                    if (existingHandler.Method == prospectiveHandler.Method && existingHandler.Target == prospectiveHandler.Target)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }

        /// <summary>
        /// Runs each queued action on an editor update after its condition returns true, then drops
        /// it from the queue.
        /// </summary>
        internal static class ContinuationManager
    {
        private static readonly List<Job> jobs = new List<Job>();

        public static void Clear()
        {
            jobs.Clear();
        }

        public static void Add(Func<bool> completed, Action continueWith)
        {
            // Subscribes only when the queue goes from empty to non-empty, so Update is never
            // attached twice.
            if (!jobs.Any())
            {
                // First request, so start the editor callback
                EditorApplication.update += Update;
            }

            jobs.Add(new Job(completed, continueWith));
        }

        private static void Update()
        {
            // Walks backwards so RemoveAt does not skip the next job.
            for (var i = jobs.Count - 1; i >= 0; i--)
            {
                // Made sure the loop gets terminated properly
                if (i >= jobs.Count)
                {
                    break;
                }

                var job = jobs[i];
                if (job.Completed())
                {
                    // Run our continuation function
                    job.ContinueWith();

                    // Remove the job from the list
                    jobs.RemoveAt(i);
                }
            }

            // Unhooks when empty; a later Add hooks it again.
            if (!jobs.Any())
            {
                // No more jobs, so stop the editor callback
                EditorApplication.update -= Update;
            }
        }

        private class Job
        {
            public Job(Func<bool> completed, Action continueWith)
            {
                Completed = completed;
                ContinueWith = continueWith;
            }

            public Func<bool> Completed { get; private set; }

            public Action ContinueWith { get; private set; }
        }
    }
}
