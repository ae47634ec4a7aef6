/*
 * Callback type that hands over a list of CandidateReserveProgram entries.
 */
using System.Collections.Generic;
using static twitterAPforSV.AppData;
namespace twitterAPforSV.Control
{
    public delegate void NotifyCandidateProgram(List<CandidateReserveProgram> list);

}
