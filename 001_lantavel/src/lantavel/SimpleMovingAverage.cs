using System.Collections.Generic;

namespace lantavel
{
    public interface IMovingAverage
    {
        void AddSample(double val);
        double Average { get; }
    }

    /// <summary>
    /// Mean of the last window samples; until window samples have come, the mean of those so far.
    /// </summary>
    public class SimpleMovingAverage : IMovingAverage
    {
        private readonly int window;
        private readonly Queue<double> samples = new Queue<double>();
        private double sum;

        public SimpleMovingAverage(int window)
        {
            this.window = window;
        }

        public void AddSample(double val)
        {
            samples.Enqueue(val);
            sum += val;
            if (samples.Count > window)
                sum -= samples.Dequeue();
        }

        public double Average
        {
            get { return samples.Count == 0 ? 0 : sum / samples.Count; }
        }
    }
}
