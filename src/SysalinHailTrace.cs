/*
 * Serializable shapes for a paged hail-trace result: a page number, a page size and a list of
 * per-date items with hail sizes, wind speed and tornado rank. Only the algorithm hail size may be
 * null.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class SysalinHailTraceEvent
{
    public int page {get; set;}
    public int page_size { get; set; }
    public List<SysalinHailTraceItem> results { get; set; }
}

[Serializable]

public class SysalinHailTraceItem
{
    public DateTime date { get; set; }
    public float? max_algorithm_hail_size { get; set; }
    public float max_meteorologist_hail_size { get; set; }
    public int max_meteorologist_wind_speed_mph { get; set; }
    public int max_meteorologist_tornado_ef_rank { get; set; }
}
