/*
 * Declares an empty internal class with only a parameterless constructor.
 */
namespace QuaroLor.Brirelio.Elm.Transmitter.Proxy.Sd20090803 {
    internal class test {
        public test() {
        }
    }
}
