/*
 * Test tag processor that answers Ping by calling the translator back a randomised number of times
 * and returning the concatenated payloads.
 */
using System;
using System.Threading;

namespace MELSALIO.DataAcquisition.Udf.Plugins
{
    /// <summary>
    /// Simple implementation provided for testing purposes only.
    /// </summary>
    internal class TagProcessorPing : TagProcessor
    {
        private System.Random _random;
        /// <summary>
        /// Incremented once per instance, so the instances get the distinct, repeatable seeds 1, 2,
        /// 3 and so on.
        /// </summary>
        private static int    s_randomSeed;

        public TagProcessorPing(string tag) : base(tag)
        {
            _random = new System.Random(Interlocked.Increment(ref s_randomSeed));
        }

        public override ResultFromPlugin Ping(IDevice device, double numberOfCallbacks)
        {
            if (device == null)
                throw new ArgumentNullException(nameof(device));

            var result = string.Empty;
            for (var j = RandomizeNumberOfCallbacks(numberOfCallbacks); j > 0; j--)
            {
                // Assumes a string result; any other reply throws, and the batch processor reports
                // ErrorPluginInternal.
                result += ((ResultToPluginString)device.Send(new RequestFromPluginPingPayload())).Value;
            }

            return new ResultFromPluginString(CompletionStatus.Okay, "PONG " + Tag + ": " + result);
        }

        /// <summary>
        /// The whole part is the base count, and the fraction in thousandths is the chance of one
        /// extra call: 2.25 gives 2 calls, or 3 when Next(1000) is below 250.
        /// </summary>
        private int RandomizeNumberOfCallbacks(double input)
        {
            var dn   = Math.Floor(input);
            var n    = (int)dn;
            if (dn != input)
            {
                var fraction = (int)((input - dn) * 1000);
                if (_random.Next(1000) < fraction)
                {
                    // bump up to an extra call
                    n++;
                }
            }
            return n;
        }
    }
}
