/*
 * Campaign content records: a campaign's key, name, icon key and world list, with each world entry
 * sortable by its Index.
 */
using System;
using System.Collections.Generic;


public class CampaignDataWorldData : IComparable
{
    public int      Index;
    public string   WorldKey;

    public CampaignDataWorldData()
    {
    }

    public int CompareTo(object obj)
    {
        // An argument of another type fails the cast; a null argument fails on reading Index.
        CampaignDataWorldData other = (CampaignDataWorldData)obj;
        return Index.CompareTo(other.Index);
    }
}

public class CampaignData
{
    public string                           Key;
    public string                           Name;
    public string                           IconKey;
    public List<CampaignDataWorldData>      Worlds = new List<CampaignDataWorldData>();

    public CampaignData()
    {
    }
}
