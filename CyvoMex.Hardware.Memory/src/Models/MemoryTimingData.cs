/*
 * A mutable set of decoded SDRAM timing parameters plus the list of supported CAS latencies. Each
 * time value is a nullable decimal in nanoseconds. Null is kept distinct from zero, so a parameter
 * that was never set is not mistaken for a zero delay. Decimal holds base-10 fractions such as
 * 0.125 exactly.
 */
using System.Collections.Generic;

namespace CyvoMex.Hardware.Memory.Models;

public sealed class MemoryTimingData
{
    public MemoryTimingData()
    {
        // The only collection starts empty rather than null.
        CASLatenciesSupported = [];
    }

    /// <summary>
    /// The two time bases are stored alongside the timings they sit next to; nothing in this class
    /// derives one from another.
    /// </summary>
    public decimal? MediumTimeBaseNanoseconds { get; set; }
    public decimal? FineTimeBaseNanoseconds { get; set; }
    public decimal? MinimumCycleTimeNanoseconds { get; set; }
    public decimal? MaximumCycleTimeNanoseconds { get; set; }
    /// <summary>
    /// Plain integers with no unit, unlike every other member, which is in nanoseconds.
    /// </summary>
    public IReadOnlyList<int> CASLatenciesSupported { get; set; }
    public decimal? MinimumCASLatencyTimeNanoseconds { get; set; }
    public decimal? MinimumWriteRecoveryTimeNanoseconds { get; set; }
    public decimal? MinimumRASToCASDelayTimeNanoseconds { get; set; }
    public decimal? MinimumActivateToActivateDelayTimeNanoseconds { get; set; }
    public decimal? MinimumRowPrechargeDelayTimeNanoseconds { get; set; }
    public decimal? MinimumActiveToPrechargeDelayTimeNanoseconds { get; set; }
    public decimal? MinimumActiveToActiveRefreshDelayTimeNanoseconds { get; set; }
    public decimal? MinimumRefreshRecoveryDelayTimeNanoseconds { get; set; }
    /// <summary>
    /// The 1, 2 and 4 refresh recovery variants are separate from the unnumbered refresh recovery
    /// value above and are set independently.
    /// </summary>
    public decimal? MinimumRefreshRecoveryDelayTime1Nanoseconds { get; set; }
    public decimal? MinimumRefreshRecoveryDelayTime2Nanoseconds { get; set; }
    public decimal? MinimumRefreshRecoveryDelayTime4Nanoseconds { get; set; }
    public decimal? MinimumWriteToReadTimeNanoseconds { get; set; }
    public decimal? MinimumReadToPrechargeTimeNanoseconds { get; set; }
    public decimal? MinimumFourActivateWindowTimeNanoseconds { get; set; }
    public decimal? MinimumActivateToActivateDelayDifferentBankGroupNanoseconds { get; set; }
    public decimal? MinimumActivateToActivateDelaySameBankGroupNanoseconds { get; set; }
    public decimal? MinimumCASToCASDelaySameBankGroupNanoseconds { get; set; }
    public decimal? MinimumWriteToReadTimeDifferentBankGroupNanoseconds { get; set; }
    public decimal? MinimumWriteToReadTimeSameBankGroupNanoseconds { get; set; }
    public decimal? SameBankRefreshRecoveryTimeNanoseconds { get; set; }
    /// <summary>
    /// The 3DS different-logical-rank values are kept apart from the same-rank refresh values.
    /// </summary>
    public decimal? NormalRefreshRecoveryTime3DSDifferentLogicalRankNanoseconds { get; set; }
    public decimal? FineGranularityRefreshRecoveryTime3DSDifferentLogicalRankNanoseconds { get; set; }
    public decimal? SameBankRefreshRecoveryTime3DSDifferentLogicalRankNanoseconds { get; set; }
}
