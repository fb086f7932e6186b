using System;

namespace PelsaVik.UserAgent.Sdk
{
    /// <summary>
    /// A lazily computed value that stays latched after its first computation until Reset, after
    /// which the next read computes it again.
    /// </summary>
    public class LatchableLazy<T>
    {
        private readonly Func<T> _valueFactory;
        private readonly bool _isThreadSafe;
        private Lazy<T> _lazy;

        public LatchableLazy(Func<T> valueFactory, bool isThreadSafe)
        {
            _valueFactory = valueFactory ?? throw new ArgumentNullException(nameof(valueFactory));
            _isThreadSafe = isThreadSafe;
            Reset();
        }

        public T Value => _lazy.Value;

        public void Reset()
        {
            _lazy = new Lazy<T>(_valueFactory, _isThreadSafe);
        }
    }
}
