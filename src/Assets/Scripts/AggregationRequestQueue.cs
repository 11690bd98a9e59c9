/*
 * Keeps open aggregation requests and moves each one, with its result, to a completed list when it
 * is resolved. Only requests whose page is at or below the active page are offered for processing.
 */
using System.Collections.Generic;
using UnityEngine;



public class AggregationRequestQueue
{
    private List<AggregationRequest> requests = new List<AggregationRequest>();

    private List<AggregationRequest> completedRequests = new List<AggregationRequest>();

    /// <summary>
    /// Every add sets this flag. In this class only Clear resets it; handling requests does not.
    /// </summary>
    public bool hasNewUpdates = false;

    public void AddRequestToQueue(AggregationRequest r)
    {
        requests.Add(r);
        hasNewUpdates = true;
    }
    public List<AggregationRequest> GetAvailableRequests(int activePageID)
    {
        return requests.FindAll(o => o.page <= activePageID);
    }

    public void ResolveRequest(AggregationRequest r, List<string> aggregation)
    {
        try
        {
            requests.Remove(r);
            r.result = aggregation;
            completedRequests.Add(r);
        }
        catch
        {
            Debug.LogError("Request was not in open requests!");
        }
    }

    public void Clear()
    {

        requests = new List<AggregationRequest>();
        completedRequests = new List<AggregationRequest>();
        hasNewUpdates = false;
    }
}
