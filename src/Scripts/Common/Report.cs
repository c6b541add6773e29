/*
 * Holds the report reply: an update flag and pending orders.
 */
using System;


[Serializable]
public class Report
{
    public string requiresUpdate;
    public Order[] orders; 
}
