namespace ZalviRia.ServiceContracts
{
    public interface IRandomNumberGenerator
    {
        /// <summary>
        /// Returns arrLenght random bytes.
        /// </summary>
        byte[] GetBytes(int arrLenght);
    }
}
