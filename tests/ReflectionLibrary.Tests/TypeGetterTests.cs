/*
 * xUnit tests for TypeGetter built on fixture types declared in this same assembly. IFixture has
 * two usable implementations plus three that are expected to be skipped: one with no parameterless
 * constructor, one abstract and one open generic. BaseFixture has one concrete subclass, and there
 * is one interface with no implementations and one that is never registered. ProcessedGetter
 * registers three types, optionally captures the print output and scans the assembly, and each
 * test then checks the printed lines or what CreateInstance returns. TryInput lambdas script the
 * user's answers, while NeverAsked marks the cases where no prompt should occur.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using ReflectionLibrary;
using Xunit;

namespace ReflectionLibrary.Tests
{
    public interface IFixture { }
    public class FirstImpl : IFixture { }
    public class SecondImpl : IFixture { }
    public class NoDefaultConstructorImpl : IFixture
    {
        public NoDefaultConstructorImpl(int value) { }
    }
    public abstract class AbstractImpl : IFixture
    {
        public AbstractImpl() { }
    }
    public class GenericImpl<T> : IFixture { }

    public class BaseFixture { }
    public class DerivedFixture : BaseFixture { }
    public abstract class AbstractDerivedFixture : BaseFixture
    {
        public AbstractDerivedFixture() { }
    }

    public interface IWithoutImplementations { }
    public interface IUnregistered { }
    public class UnregisteredImpl : IUnregistered { }

    public class TypeGetterTests
    {
        /// <summary>
        /// The scan covers this whole assembly, so UnregisteredImpl and the test classes are also
        /// seen and must not count toward the registered types.
        /// </summary>
        private static readonly Assembly Fixtures = typeof(IFixture).Assembly;

        private static TypeGetter ProcessedGetter(TypeGetter.TryInput tryInput, List<string> printed = null)
        {
            TypeGetter getter = new TypeGetter(tryInput);
            getter.AddType(typeof(IFixture));
            getter.AddType(typeof(BaseFixture));
            getter.AddType(typeof(IWithoutImplementations));
            if (printed != null)
            {
                // The capture has to be attached before Process, or the finds would not be
                // collected.
                getter.SetPrint(printed.Add);
            }
            getter.Process(Fixtures);
            return getter;
        }

        private static void NeverAsked(Type sourceT, List<Type> list, out object val)
        {
            // Tests that pass this delegate rely on an unexpected prompt surfacing as an exception
            // instead of an answer.
            throw new InvalidOperationException("TryInput must not be called");
        }

        [Fact]
        public void AddType_RegisteredClassIsCreatedFromItsOnlySubclassWithoutAsking()
        {
            TypeGetter getter = new TypeGetter(NeverAsked);
            getter.AddType(typeof(BaseFixture));
            getter.Process(Fixtures);

            // AbstractDerivedFixture is abstract, which leaves DerivedFixture as the only
            // candidate, so no choice is needed.
            Assert.IsType<DerivedFixture>(getter.CreateInstance<BaseFixture>());
        }

        [Fact]
        public void Process_ReportsEachFindThroughPrint()
        {
            List<string> printed = new List<string>();
            ProcessedGetter(NeverAsked, printed);

            Assert.Contains("Найдена реализация интерфейса IFixture: FirstImpl", printed);
            Assert.Contains("Найдена реализация интерфейса IFixture: SecondImpl", printed);
            Assert.Contains("Найден наследник класса BaseFixture: DerivedFixture", printed);
        }

        [Fact]
        public void Process_SkipsRegisteredClassItselfAbstractAndOpenGenericTypesAndTypesWithoutPublicParameterlessConstructor()
        {
            List<string> printed = new List<string>();
            ProcessedGetter(NeverAsked, printed);

            // The three expected lines are FirstImpl and SecondImpl for IFixture and
            // DerivedFixture for BaseFixture. IWithoutImplementations adds none.
            Assert.Equal(3, printed.Count);
            // Reflection names an open generic type with one parameter "GenericImpl`1".
            Assert.DoesNotContain(printed, line => line.EndsWith(": BaseFixture") || line.EndsWith(": NoDefaultConstructorImpl")
                || line.EndsWith(": AbstractImpl") || line.EndsWith(": AbstractDerivedFixture") || line.EndsWith(": GenericImpl`1"));
        }

        [Fact]
        public void CreateInstance_AsksTryInputForIndexWhenSeveralMatch()
        {
            List<Type> offered = null;
            TypeGetter getter = ProcessedGetter((Type sourceT, List<Type> list, out object val) =>
            {
                Assert.Equal(typeof(IFixture), sourceT);
                offered = list;
                // An int answer is given here, while Program passes a string, so both forms are
                // expected to work. The assertion uses offered[1] and does not assume the order of
                // the list.
                val = 1;
            });

            IFixture created = getter.CreateInstance<IFixture>();

            Assert.Equal(2, offered.Count);
            Assert.IsType(offered[1], created);
        }

        [Fact]
        public void CreateInstance_AsksAgainAfterNonNumericAndOutOfRangeAnswers()
        {
            // The answers are used in order: "x" is not a number, 9 is out of range for two
            // candidates and "1" is valid. Assert.Empty then proves that exactly three prompts
            // were made.
            Queue<object> answers = new Queue<object>(new object[] { "x", 9, "1" });
            List<Type> offered = null;
            TypeGetter getter = ProcessedGetter((Type sourceT, List<Type> list, out object val) =>
            {
                offered = list;
                val = answers.Dequeue();
            });

            IFixture created = getter.CreateInstance<IFixture>();

            Assert.Empty(answers);
            Assert.IsType(offered[1], created);
        }

        [Fact]
        public void CreateInstance_GivesDefaultWhenNothingMatchesOrTypeIsUnregistered()
        {
            TypeGetter getter = ProcessedGetter(NeverAsked);

            // For a reference type, default means null.
            Assert.Null(getter.CreateInstance<IWithoutImplementations>());
            Assert.Null(getter.CreateInstance<IUnregistered>());
        }

        [Fact]
        public void Constructor_RefusesNullTryInput()
        {
            // Assert.Throws requires the exact type, so this passes only if ArgumentException
            // itself is thrown, not a subclass such as ArgumentNullException.
            Assert.Throws<ArgumentException>(() => new TypeGetter(null));
        }
    }
}
