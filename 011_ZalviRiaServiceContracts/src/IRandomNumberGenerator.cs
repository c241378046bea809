namespace ZalviRia.ServiceContracts
{
    public interface IRandomNumberGenerator
    {
        /// <summary>
        /// Returns arrLength random bytes.
        /// </summary>
        byte[] GetBytes(int arrLength);
    }
}
