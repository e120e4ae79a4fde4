using System;
using System.Collections.Generic;
using System.Reflection;

namespace ReflectionLibrary
{
    /// <summary>
    /// Класс, который ищет и создаёт экземпляры типов, совместимых с зарегистрированными.
    /// </summary>
    public class TypeGetter
    {
        /// <summary>
        /// Делегат для вывода сообщений о найденных типах.
        /// </summary>
        public delegate void Print(string str);
        private Print print;

        /// <summary>
        /// Хранилище найденных реализаций интерфейсов.
        /// </summary>
        private List<Type>[] findedInterfaceTypes;
        /// <summary>
        /// Хранилище найденных наследников классов.
        /// </summary>
        private List<Type>[] findedClassTypes;

        /// <summary>
        /// Делегат для попытки ввода от пользователя.
        /// Может бросать исключения при ошибке ввода.
        /// </summary>
        /// <exception cref="FormatException">Если ввод некорректен.</exception>
        /// <exception cref="OverflowException">Если слишком большое число.</exception>
        /// <exception cref="OutOfMemoryException">Если кончилась память.</exception>
        /// <exception cref="ArgumentNullException">Если ввод нулевой.</exception>
        /// <param name="sourceT">Тип, в котором искались реализации.</param>
        /// <param name="list">Список найденных реализаций.</param>
        /// <param name="val">Выходной параметр - индекс выбранной реализации.</param>
        public delegate void TryInput(Type sourceT, List<Type> list, out object val); // делегат, который может бросать исключения
        private TryInput tryInput;

        public void SetPrint(Print print)
        {
            this.print = print;
        }

        /// <summary>
        /// Создаёт объект, который ищет и создаёт объекты, совместимые с регистрируемыми типами.
        /// </summary>
        /// <param name="tryInput">Делегат ввода пользователя.</param>
        /// <exception cref="ArgumentException">Если tryInput == null.</exception>
        public TypeGetter(TryInput tryInput)
        {
            if (tryInput == null)
            {
                // Checked here because CreateInstanceFrom invokes the delegate without a null
                // check whenever more than one type qualifies.
                throw new ArgumentException("Нельзя передавать нулевой делегат попытки ввода индекса!");
            }
            this.tryInput = tryInput;
        }

        /// <summary>
        /// Имена зарегистрированных интерфейсов.
        /// </summary>
        private List<string> interfaces = new List<string>();
        /// <summary>
        /// Зарегистрированные классы.
        /// </summary>
        private List<Type> classes = new List<Type>();

        /// <summary>
        /// Метод, который добавляет тип в обработку.
        /// </summary>
        /// <param name="type">Регистрируемый интерфейс или класс.</param>
        public void AddType(Type type)
        {
            if (type.IsInterface)
            {
                // Interfaces are kept by name because Process matches them with
                // GetInterface(string); registering the same interface twice makes duplicate lists
                // and duplicate reports.
                interfaces.Add(type.Name); // добавляет имя интерфейса в список интерфейсов
            }
            else if (type.IsClass)
            {
                // Types that are neither interface nor class, such as structs and enums, are
                // ignored silently.
                classes.Add(type); // добавляет класс в список классов
            }
        }

        /// <summary>
        /// Проверяет, есть ли у типа открытый конструктор без параметров, через который его можно создать.
        /// </summary>
        /// <param name="type"> Определенный тип</param>
        private static bool ContainsDefaultConstructor(Type type)
        {
            // Activator cannot create abstract or open generic types, whatever their constructors.
            if (type.IsAbstract || type.ContainsGenericParameters)
            {
                return false;
            }

            foreach (ConstructorInfo info in type.GetConstructors())
            {
                // GetConstructors returns only public instance constructors, so a type with a
                // private or only parameterized constructor is skipped.
                if (!info.IsStatic && info.GetParameters().Length == 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Ищет в сборке реализации зарегистрированных интерфейсов и наследников зарегистрированных классов.
        /// </summary>
        /// <param name="assembly">Сборка, в которой ищутся типы.</param>
        public void Process(Assembly assembly)
        {
            Type[] types = assembly.GetTypes(); // создаём массив типов из сборки
            // The arrays are rebuilt on every call, so results from an earlier assembly are
            // discarded; indexes match the interfaces and classes lists at this moment.
            findedInterfaceTypes = new List<Type>[interfaces.Count]; // А это просто, для хранение найденых интерфейсов
            findedClassTypes = new List<Type>[classes.Count]; // тоже самое делаем но с классами

            for (int i = 0; i < findedInterfaceTypes.Length; i++)
            {
                findedInterfaceTypes[i] = new List<Type>(); // это чтобы была нормальная инициализация массива
            }
            for (int i = 0; i < findedClassTypes.Length; i++)
            {
                findedClassTypes[i] = new List<Type>(); // это чтобы была нормальная инициализация массива
            }

            for (int n = 0; n < types.Length; n++)
            {
                Type type = types[n]; // А здесь мы берём тайп конкретно из массива

                for (int i = 0; i < interfaces.Count; i++)
                {
                    string interfaceName = interfaces[i]; // проходим по списку интерфейсов

                    // GetInterface matches by name only, so a same-named interface from another
                    // namespace also counts; a type implementing several registered interfaces is
                    // added to each list.
                    if (type.GetInterface(interfaceName) != null && ContainsDefaultConstructor(type))
                    {
                        findedInterfaceTypes[i].Add(type); // запоминаем найденную реализацию интерфейса
                        // Printing is optional; with no SetPrint call matches are collected
                        // silently.
                        print?.Invoke("Найдена реализация интерфейса " + interfaceName + ": " + type.Name);
                    }
                }

                for (int i = 0; i < classes.Count; i++)
                {
                    Type classType = classes[i]; // проходим по списку классов

                    // IsSubclassOf excludes the registered class itself, so only derived types are
                    // collected; abstract and open generic types are skipped, as Activator cannot
                    // create them.
                    if (type.IsSubclassOf(classType) && ContainsDefaultConstructor(type))
                    {
                        findedClassTypes[i].Add(type);
                        print?.Invoke("Найден наследник класса " + classType.Name + ": " + type.Name);
                    }
                }
            }
        }

        /// <summary>
        /// Создаёт экземпляр одного из типов списка; если типов несколько, спрашивает пользователя.
        /// </summary>
        /// <typeparam name="T">Тип создаваемого объекта.</typeparam>
        /// <param name="list">Список подходящих типов с конструктором без параметров.</param>
        private T CreateInstanceFrom<T>(List<Type> list)//создать экземпляр из <т>
        {
            // An empty list means no matching type was found, so the caller gets null for
            // reference types rather than an exception.
            if (list.Count == 0)
            {
                return default(T);
            }

            Type type = null;

            if (list.Count > 1)
            {
                int index = -1;

                do
                {
                    object val;
                    // The delegate may throw; any exception escapes this loop and the method, so a
                    // caller's TryInput must catch its own input errors if it wants the prompt
                    // repeated.
                    tryInput.Invoke(typeof(T), list, out val);

                    // Only a boxed int or a numeric string is accepted; any other value, null, or
                    // an index outside 0..Count-1 leaves index at -1 and the user is asked again,
                    // so this loop only ends on a valid choice.
                    if (val is int)
                    {
                        int i = (int)val;

                        if (0 <= i && i < list.Count)
                        {
                            index = i;
                        }
                    }
                    else if (val is string)
                    {
                        int i;

                        if (Int32.TryParse((string)val, out i))
                        {
                            if (0 <= i && i < list.Count)
                            {
                                index = i;
                            }
                        }
                    }
                } while (index == -1);

                type = list[index];
            }
            else
            {
                type = list[0];
            }

            // The cast holds because every listed type was matched to T in Process and has a
            // public parameterless constructor; the constructor itself can still throw.
            return (T)Activator.CreateInstance(type);
        }

        /// <summary>
        /// Создаёт экземпляр типа, совместимого с зарегистрированным типом T.
        /// </summary>
        /// <typeparam name="T">Тип обьекта, экземпляр которого нужно создать.</typeparam>
        public T CreateInstance<T>()
        {
            Type typeT = typeof(T);

            int index;

            if (typeT.IsInterface) // если у нас интерфейс
            {
                string name = typeT.Name;

                try
                {
                    // Lookup is by simple name, matching how AddType stores interfaces, so two
                    // interfaces with the same name resolve to the first registered.
                    index = interfaces.FindIndex(str => str.Equals(name)); // выбираем
                }
                catch (ArgumentNullException)
                {
                    return default(T);
                }

                // The bounds check guards against types registered after the last Process call,
                // whose index exceeds the arrays; it also assumes Process has run, since the
                // arrays are null before that.
                if (index >= 0 && index < findedInterfaceTypes.Length)
                {
                    return CreateInstanceFrom<T>(findedInterfaceTypes[index]);
                }

                return default(T);
            }

            if (typeT.IsClass) // если T - класс
            {
                try
                {
                    // Only the exact registered class is found; asking for a subclass of a
                    // registered class returns default.
                    index = classes.FindIndex(type => typeT.IsEquivalentTo(type));
                }
                catch (ArgumentNullException)
                {
                    return default(T);
                }

                if (index >= 0 && index < findedClassTypes.Length)
                {
                    return CreateInstanceFrom<T>(findedClassTypes[index]);
                }

                return default(T);
            }

            return default(T);
        }

    }
}
