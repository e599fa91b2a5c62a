namespace RENNOTIA
{
    /// <summary>
    /// The waiting sign while the SDK talks to its servers.
    /// </summary>
    public class SGLoading : SGUIBase<SGLoading>
    {
        /// <summary>
        /// Hides the sign after time seconds unless an answer hides it first.
        /// </summary>
        public void SetAliveTime(float time)
        {
            CancelInvoke("Close");
            Invoke("Close", time);
        }
    }
}
