/*
 * Queues actions from any thread and runs them on Unity's main thread from the Update of one
 * persistent GameObject. RunOnGameThread appends to a shared static list under a lock and raises a
 * flag. Update reads the flag, moves the queued actions into a per-instance list under the same
 * lock, then runs them outside it. CreateObject must run first, and tasks submitted while no
 * instance exists are discarded.
 */
using System;
using System.Security.Cryptography;
using System.Collections.Generic;
using UnityEngine;

namespace WELVOBEX
{
    public class Q1Helper : MonoBehaviour
    {
        private static Q1Helper instance_;
        private static List<Action> tasks_ = new List<Action>();
        private static bool hasTasks_ = false;
        private List<Action> localTasks_ = new List<Action>();

        public static void CreateObject()
        {
            if (instance_ == null)
            {
                GameObject go = new GameObject("Q1Helper");
                instance_ = go.AddComponent<Q1Helper>();
            }
        }

        void Awake()
        {
            // Keeps the helper alive across scene loads so queued tasks keep draining.
            DontDestroyOnLoad(this);
        }

        public void OnDisable()
        {
            if (instance_ == this)
            {
                // Clearing the reference lets a later CreateObject build a fresh helper.
                instance_ = null;
            }
        }

        void Update()
        {
            // Read without the lock, so a task added just after this check runs on a later frame.
            if (!hasTasks_)
            {
                return;
            }
            localTasks_.Clear();
            lock (tasks_)
            {
                localTasks_.AddRange(tasks_);
                tasks_.Clear();
                hasTasks_ = false;
            }

            // Running outside the lock lets other threads keep queuing. Tasks added during this
            // loop wait for the next frame.
            for (int i = 0; i < localTasks_.Count; ++i)
            {
                try
                {
                    localTasks_[i]();
                }
                catch (Exception e)
                {
                    // Catching per task means one failing callback does not skip the rest.
                    Debug.LogWarning("Failed to invoke callback: " + e.Message);
                }
            }
        }

        public static void RunOnGameThread(Action task)
        {
            if (instance_ == null)
            {
                //作为IPlugin插件运行时，用户初始化回调有可能触发得太早
                //所以需要先判断Helper是否已创建
                return;
            }
            if (task == null)
            {
                return;
            }

            lock (tasks_)
            {
                tasks_.Add(task);
                hasTasks_ = true;
            }
        }
    }
}
