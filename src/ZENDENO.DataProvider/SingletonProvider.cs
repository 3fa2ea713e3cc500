/*
 * Gives one lazily created instance of T for each type argument: the nested class's explicit
 * static constructor defers creating instance until Instance is first read, and the runtime runs
 * that type initializer only once, even across threads.
 */
namespace ZENDENO.DataProvider.InterfaceLayer
{
    /// <summary>
    /// 单例提供者：每个类型一个共享实例
    /// </summary>
    public class SingletonProvider<T> where T : new()
    {
        private SingletonProvider()
        {
        }

        public static T Instance
        {
            get
            {
                return SingletonCreator.instance;
            }
        }

        private class SingletonCreator
        {
            static SingletonCreator()
            {
            }

            internal static readonly T instance = new T();
        }
    }
}
