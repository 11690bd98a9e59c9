/*
 * Holds a pending aggregation for one user and page, the Mirror connection passed in with it, and
 * the result once AggregationRequestQueue resolves it.
 */
using Mirror;
using System.Collections.Generic;
using UnityEngine;


public class AggregationRequest
{


    public int page { get; private set; }
    public User user { get; private set; }

    public List<string> result;

    public NetworkConnection con;

    public AggregationRequest(User _user, int _page, NetworkConnection _con)
    {
        this.page = _page;
        this.user = _user;
        this.con = _con;
    }


}
