/*
 * Registers IShape and Animal with a TypeGetter, scans the running assembly and then asks it for
 * one instance of each type. Circle and Square both implement IShape, so that request can reach
 * TryInput, which lists the candidates and reads the user's choice from the console. A closed
 * input stream is raised as ArgumentNullException, which Main catches to return exit code 1.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using ReflectionLibrary;

namespace Example
{
    public interface IShape
    {
        string Describe();
    }

    public class Circle : IShape
    {
        public string Describe() { return "круг"; }
    }

    public class Square : IShape
    {
        public string Describe() { return "квадрат"; }
    }

    public class Animal
    {
    }

    public class Cat : Animal
    {
    }

    public static class Program
    {
        /// <summary>
        /// Показывает варианты и возвращает строку, введённую пользователем; TypeGetter сам её разбирает.
        /// </summary>
        private static void TryInput(Type sourceT, List<Type> list, out object val)
        {
            Console.WriteLine("Найдено несколько реализаций " + sourceT.Name + ":");
            for (int i = 0; i < list.Count; i++)
            {
                // The printed index is zero-based, matching the tests, where an answer of 1
                // selects list[1].
                Console.WriteLine(i + ": " + list[i].Name);
            }
            Console.Write("Введите индекс: ");

            string line = Console.ReadLine();
            // ReadLine gives null once input has ended, so there is no answer to hand back; Main
            // catches this exception type.
            if (line == null)
            {
                throw new ArgumentNullException(nameof(val), "Ввод закончился.");
            }
            val = line;
        }

        public static int Main()
        {
            TypeGetter getter = new TypeGetter(TryInput);
            getter.AddType(typeof(IShape));
            getter.AddType(typeof(Animal));
            // SetPrint comes before Process so that each find is reported during the scan.
            getter.SetPrint(Console.WriteLine);
            getter.Process(Assembly.GetExecutingAssembly());

            try
            {
                IShape shape = getter.CreateInstance<IShape>();
                Console.WriteLine("Создан IShape: " + shape.GetType().Name + " (" + shape.Describe() + ")");

                Animal animal = getter.CreateInstance<Animal>();
                Console.WriteLine("Создан Animal: " + animal.GetType().Name);
            }
            catch (ArgumentNullException e)
            {
                // Ends the line left open by the Console.Write prompt before the message is shown.
                Console.WriteLine();
                Console.WriteLine(e.Message);
                return 1;
            }

            return 0;
        }
    }
}
