/*
 * Collapses concurrent requests for equal tasks into one run. The first PerformTask call for a
 * task drives the subclass's DoPerformTask coroutine, while later calls for an equal task made
 * before it finishes only add their callback and end at once. When the run completes, every
 * gathered callback receives the same result. Each callback runs on its own, so one that throws is
 * logged and the rest still run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Rebar.Util {
  public abstract class MultiCallbackTaskPerformer<TTask,TResult> where TTask : IEquatable<TTask> {
    public delegate void ResultCallback(TResult loadedObject);
    
    /// <summary>
    /// Keyed by TTask's equality; holds only tasks whose run is still in progress.
    /// </summary>
    Dictionary<TTask,TaskInfo> PendingTasks = new Dictionary<TTask,TaskInfo>();
    
    protected MultiCallbackTaskPerformer(){
    }
    
    public IEnumerator PerformTask(TTask task, ResultCallback callback){
      TaskInfo taskInfo = null;
      if(PendingTasks.ContainsKey(task)){
        taskInfo = PendingTasks[task];
      }
      if(taskInfo != null){
        taskInfo.AddCallback(callback);
        yield break;
      }

      taskInfo = new TaskInfo(callback);
      PendingTasks[task] = taskInfo;
      
      var result = default(TResult);
      // If DoPerformTask reports several times, the last value wins; if it never reports,
      // callbacks get default(TResult).
      var taskEnum = DoPerformTask(task, (taskResult) => {
        result = taskResult;
      });
      while(taskEnum.MoveNext()){
        yield return taskEnum.Current;
      }
      
      // Removed before callbacks run, so a callback that requests the same task starts a fresh run
      // instead of joining the finished one.
      PendingTasks.Remove(task);

      CallCallbacks(taskInfo, task, result);
    }
    
    private void CallCallbacks(TaskInfo loadInfo, TTask task, TResult result){
      Delegate[] invocationList = loadInfo.Callbacks.GetInvocationList();
      foreach(Delegate callback in invocationList){
        if(callback != null){
          try {
            ((ResultCallback)callback)(result);
          }
          catch(Exception ex){
            // make sure that the other callbacks are called, even if there's an exception
            Debug.LogError("Exception raised in callback after completing task "+task);
            object context = callback.Target;
            if(context is UnityEngine.Object){
              // maybe this will help us figure out where the problem is
              Debug.LogException(ex, (UnityEngine.Object)context);
            }
            else{
              // gotta do it here instead
              Debug.LogException(ex);
            }
          }
        }
      }
    }
    
    protected abstract IEnumerator DoPerformTask(TTask task, ResultCallback loadedCallback);
    
    private class TaskInfo {
      public ResultCallback Callbacks;
      
      public TaskInfo(ResultCallback callback){
        this.Callbacks = callback;
      }
      
      public void AddCallback(ResultCallback callback){
        this.Callbacks += callback;
      }
    }
  }
}
