namespace lantavel
{
    /// <summary>
    /// State of a trend or of a scan through a series.
    /// </summary>
    public enum states { none, buy, sell, rising, faling }

    /// <summary>
    /// Side of a trade: BUY reads the ask price, SELL the bid. Buy is another name for BUY.
    /// </summary>
    public enum TradeOpEx { BUY, SELL, Buy = BUY }

    public enum ExtremType { none, min, max }

    /// <summary>
    /// Where a point lies against a price tunnel.
    /// </summary>
    public enum Position { IsInside, AboveTopLine, BelowBottomLine }

    /// <summary>
    /// Chart time frames in ladder order. Each rung has two names of the same value: the tfi_
    /// names of Time and the names of DateSelector.
    /// </summary>
    public enum TimeFrameEx
    {
        tfi_TICK, tfi_1min, tfi_5min, tfi_15min, tfi_30min, tfi_1hour, tfi_4hour, tfi_1day, tfi_1week,
        Ticks = tfi_TICK, Minutes1 = tfi_1min, Minutes5 = tfi_5min, Minutes15 = tfi_15min,
        Minutes30 = tfi_30min, Hour = tfi_1hour, Hour4 = tfi_4hour, Weeks = tfi_1week
    }

    /// <summary>
    /// Logger levels, compared as numbers: a message passes when its level is not above the
    /// logger's, so none lets only none through and all lets everything through.
    /// </summary>
    public enum LogLevel { none, all }
}
