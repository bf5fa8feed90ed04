/*
 * Carries four timing values for one tap (press time, judgement time, compared beat time and
 * offset) and formats them as one labeled string.
 */
using System;
using Boo.Lang.Runtime;

[Serializable]
public struct AudioDataPoint
{
    public AudioDataPoint(double tapPressTime, double tapJudgementTime, double compareBeatTime, double offset)
    {
        this.tapPressTime = tapPressTime;
        this.tapJudgementTime = tapJudgementTime;
        this.compareBeatTime = compareBeatTime;
        this.offset = offset;
    }

    public override string ToString()
    {
        // Each double goes through its default ToString, so the decimal separator follows the
        // current culture.
        return "{ tapPressTime: " + tapPressTime + ", " + "tapJudgementTime: " + tapJudgementTime + ", " +
               "compareBeatTime: " + compareBeatTime + ", " + "offset: " + offset + " }";
    }

    public double tapPressTime;

    public double tapJudgementTime;

    public double compareBeatTime;

    public double offset;
}
