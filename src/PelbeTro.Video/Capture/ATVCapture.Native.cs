namespace PelbeTro.Video.Capture
{
    public partial class ATVCapture
    {
        private unsafe MACapture.CATVCapture* Create()
        {
            m_pCapture = MACapture.ATVCapture_Create();
            return m_pCapture;
        }

        /// <summary>Creates the surface allocator that calls OnNewFrame and OnNewSurface.</summary>
        private unsafe void CreateAllocator()
        {
            m_pAllocator = MACapture.ATVCapture_CreateAllocator(m_pCapture, _ptrOnNewFrame, _ptrOnNewSurface);
        }

        /// <summary>Refills Pins with the input pins of the selected audio device.</summary>
        private unsafe void FillPins()
        {
            _pins.Clear();
            foreach (string pin in MACapture.ATVCapture_GetPinNames(m_pCapture != null ? (MACapture.CAudioDevice*)((byte*)m_pCapture + 184) : null))
                _pins.Add(pin);
        }
    }
}
