/*
 * Event arguments that carry one integer BoardcastType, given to the constructor and settable
 * afterwards.
 */
using System;

namespace AirplayLibWrapper
{
    public class BoardcastEventArgs : EventArgs
    {
        public int BoardcastType { get; set; }
        public BoardcastEventArgs(int boardcastType)
        {
            BoardcastType = boardcastType;
        }
    }
}
