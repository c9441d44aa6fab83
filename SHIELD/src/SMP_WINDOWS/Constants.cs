/*
 * Declares integer result codes for upgrade outcomes and a general Result holder carrying a code,
 * tag, caption, message and payload object.
 */
using System;

namespace SMP_WINDOWS
{
    public class Constant
    {
        public const int UPGRADE_TRUE = 101;
        public const int UPGRADE_FALSE = 102;
        public const int DIR_SIZE_EXCEEDED = 103;
    }

    public class Result
    {
        public int resultCode { get; set; }
        public String SpecialTag { get; set; }
        public String Caption { get; set; }
        public String Message { get; set; }
        public Object resultObject { get; set; }
    }
}
