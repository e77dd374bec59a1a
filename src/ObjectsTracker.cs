/*
 * Records objects through weak references so tracking does not keep them alive. The report can
 * then list which tracked objects are still in memory, for example after a level unload.
 */
using System;
using System.Collections.Generic;

public class ObjectsTracker
{
    private struct Record
    {
        public WeakReference link;
        public string errorMessage;
    }

    private List<Record> links = new List<Record>();

    public void AddTrackedObject(object obj, string errorMessage = "")
    {
        Record r;
        r.link = new WeakReference(obj);
        r.errorMessage = errorMessage;
        links.Add(r);
    }

    public void Clear()
    {
        links.Clear();
    }

    public string GetReport(out int trackedObjects, out int aliveObjects)
    {
        trackedObjects = links.Count;
        aliveObjects = 0;
        string resultReport = string.Empty;

        // Entries are never removed as objects die, so trackedObjects counts every registration
        // since the last Clear.
        for (int i = 0; i < trackedObjects; i++)
        {
            var record = links[i];
            if (record.link.IsAlive)
            {
                aliveObjects++;
                resultReport += "Alive object found. Type:" + links[i].link.Target.GetType().ToString()+" message="+links[i].errorMessage+"\n";
            }
        }

        // Ends with a summary such as "2 from 5 are alive" after the per-object lines.
        return resultReport + aliveObjects.ToString() +" from " + trackedObjects.ToString()+ " are alive";
    }
}
