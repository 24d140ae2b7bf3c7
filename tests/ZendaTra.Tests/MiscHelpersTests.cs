/*
 * Checks the small helpers from the Misc library one by one: the timer, the callable weak
 * reference, TimeOfDay parsing and comparison, the input regexes, the Uri query and path helpers,
 * and version comparison. The tests share no state and need no container.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using QuasaDex.Misc.Core;
using QuasaDex.Misc.Core.ExtensionMethods;
using QuasaDex.Misc.Core.TimeOfDay;
using QuasaDex.Misc.Core.Timer;
using QuasaDex.Misc.Core.WeakReferences;
using Xunit;

namespace ZendaTra.Tests
{
    public class MiscHelpersTests
    {
        [Fact]
        public async Task NMTimer_RunsCallbackOnceAfterDelay_AndNotAfterCancel()
        {
            var fired = new TaskCompletionSource<bool>();
            new NMTimer(20, () => fired.TrySetResult(true)).Start();
            // The timer has 5 s to fire; WhenAny returns the fired task only if the callback ran
            // before the delay ended.
            Assert.Same(fired.Task, await Task.WhenAny(fired.Task, Task.Delay(5000)));

            var calls = 0;
            var cancelled = new NMTimer(50, () => calls++);
            cancelled.Start();
            // The timer is cancelled well within its 50 ms, and after a 200 ms wait it must not
            // have called back.
            cancelled.Cancel();
            await Task.Delay(200);
            Assert.Equal(0, calls);
        }

        [Fact]
        public void NMCallableWeakRef_CallsOnlyWhileTargetIsAlive()
        {
            var target = new object();
            var weakRef = new NMCallableWeakRef<object>(target);
            object received = null;
            weakRef.CallWithNullSafeTarget(t => received = t);
            Assert.Same(target, received);

            // Collect, wait for finalizers, then collect again, so the object is gone before the
            // call below.
            var collected = CreateWeakRefToGarbage();
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            var called = false;
            collected.CallWithNullSafeTarget(t => called = true);
            Assert.Null(collected.Target);
            Assert.False(called);
            // Keeps the first target alive to the end, so only the second reference can lose its
            // object.
            GC.KeepAlive(target);
        }

        /// <summary>
        /// NoInlining keeps the new object out of the test's own frame, so no local can keep it
        /// reachable when the collector runs.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static NMCallableWeakRef<object> CreateWeakRefToGarbage()
        {
            return new NMCallableWeakRef<object>(new object());
        }

        [Fact]
        public void TimeOfDay_ParsesFormatsAndCompares()
        {
            var morning = TimeOfDay.Parse("7:05");
            Assert.Equal("07:05:09", TimeOfDay.Parse("07:05:09").ToString("HH:mm:ss"));
            // 7 × 60 + 5 = 425 minutes. Missing seconds count as 0, which is why 7:05 is less than
            // 07:05:01.
            Assert.Equal(425, morning.TotalMinutes);
            Assert.True(morning < TimeOfDay.Parse("07:05:01"));
            Assert.True(morning == new DateTime(2020, 1, 2, 7, 5, 0).GetTimeOfDay());
            // A TimeOfDay compares with a DateTime by its time of day, so 7:05 comes before noon
            // whatever the date.
            Assert.True(morning < new DateTime(2020, 1, 2, 12, 0, 0));

            // 3725 s = 3600 + 120 + 5, which is one hour, two minutes and five seconds.
            var fromSeconds = new TimeOfDay { TotalSeconds = 3725 };
            Assert.Equal(new TimeOfDay(1, 2, 5), fromSeconds);
        }

        [Fact]
        public void TimeOfDay_RejectsOutOfRangeAndMalformedInput()
        {
            TimeOfDay result;
            // 24:00 is past the last valid hour, "7" lacks minutes, and letters are no number, so
            // each parse fails. Minute 60 in the constructor throws.
            Assert.False(TimeOfDay.TryParse("24:00", out result));
            Assert.False(TimeOfDay.TryParse("7", out result));
            Assert.False(TimeOfDay.TryParse("ab:cd", out result));
            Assert.Throws<ArgumentException>(() => new TimeOfDay(1, 60));
        }

        [Fact]
        public void Regexes_BlzAndBic()
        {
            // The "SoFar" patterns accept input that can still grow into a valid value, for
            // checking while the user types; the full patterns need the whole value.
            Assert.Matches(Regexes.FormallyCorrectBlzSoFar, "1002");
            Assert.DoesNotMatch(Regexes.FormallyCorrectBlzSoFar, "0");
            // A full bank code is eight digits, so seven are too few; "90020030" is refused
            // although it has eight.
            Assert.Matches(Regexes.FormallyCorrectBlz, "10020030");
            Assert.DoesNotMatch(Regexes.FormallyCorrectBlz, "1002003");
            Assert.DoesNotMatch(Regexes.FormallyCorrectBlz, "90020030");

            Assert.Matches(Regexes.FormallyCorrectBicSoFar, "ABCDDE1");
            Assert.DoesNotMatch(Regexes.FormallyCorrectBicSoFar, "ABCDFR");
            // A full BIC has 8 or 11 characters, so 9 is refused.
            Assert.Matches(Regexes.FormallyCorrectBic, "ABCDDEFF");
            Assert.Matches(Regexes.FormallyCorrectBic, "ABCDDEFF123");
            Assert.DoesNotMatch(Regexes.FormallyCorrectBic, "ABCDDEFF1");
        }

        [Fact]
        public void Regexes_EMailAddress_CompleteAndSoFar()
        {
            Assert.Matches(Regexes.FormallyCorrectEMailAddress, "john.doe@example.de");
            Assert.DoesNotMatch(Regexes.FormallyCorrectEMailAddress, "john.doe@");

            // The partial pattern accepts empty input and an address cut off at any point. It
            // rejects what no completion can repair: a leading dot, two dots in a row, a dot
            // before @, a space or a second @.
            Assert.Matches(Regexes.FormallyCorrectEMailAddressSoFar, "");
            Assert.Matches(Regexes.FormallyCorrectEMailAddressSoFar, "john");
            Assert.Matches(Regexes.FormallyCorrectEMailAddressSoFar, "john.");
            Assert.Matches(Regexes.FormallyCorrectEMailAddressSoFar, "john.doe@exa");
            Assert.DoesNotMatch(Regexes.FormallyCorrectEMailAddressSoFar, ".john");
            Assert.DoesNotMatch(Regexes.FormallyCorrectEMailAddressSoFar, "john..doe");
            Assert.DoesNotMatch(Regexes.FormallyCorrectEMailAddressSoFar, "john.@");
            Assert.DoesNotMatch(Regexes.FormallyCorrectEMailAddressSoFar, "jo hn");
            Assert.DoesNotMatch(Regexes.FormallyCorrectEMailAddressSoFar, "a@b@c");
        }

        [Fact]
        public void Regexes_HtmlTagsAndWhitespace()
        {
            // All three forms of the break tag become a newline, while other tags are removed and
            // their text kept.
            Assert.Equal("a\nb\nc\nd", Regexes.BrTags.Replace("a<br>b<br/>c</br>d", "\n"));
            Assert.Equal("bold and text", Regexes.HtmlTags.Replace("<b>bold</b> and <p>text</p>", ""));

            Assert.DoesNotMatch(Regexes.Whitespace, "abc");
            // A run of mixed whitespace such as " \t " becomes a single space.
            Assert.Equal("a b c", Regexes.Whitespace.Replace("a \t b\nc", " "));
        }

        [Fact]
        public void Uri_AddOrReplaceQueryParameter()
        {
            // The parameter is appended with ? or &. An existing one is replaced in place with the
            // order kept, "$1x" is kept as typed, and a fragment stays after the query.
            Assert.Equal("http://x.de/a?b=1", new Uri("http://x.de/a").AddOrReplaceQueryParameter("b", "1").AbsoluteUri);
            Assert.Equal("http://x.de/a?b=1&c=2", new Uri("http://x.de/a?b=1").AddOrReplaceQueryParameter("c", "2").AbsoluteUri);
            Assert.Equal("http://x.de/a?b=2&c=3", new Uri("http://x.de/a?b=1&c=3").AddOrReplaceQueryParameter("b", "2").AbsoluteUri);
            Assert.Equal("http://x.de/a?b=$1x", new Uri("http://x.de/a?b=1").AddOrReplaceQueryParameter("b", "$1x").AbsoluteUri);
            Assert.Equal("http://x.de/a?k=v#frag", new Uri("http://x.de/a#frag").AddOrReplaceQueryParameter("k", "v").AbsoluteUri);
        }

        [Fact]
        public void Uri_GetParametersAndPaths()
        {
            var url = new Uri("http://x.de/api/v1/items/?id=7&name=a%20b");
            var parameters = url.GetParameters();
            // Values come back decoded, %20 as a space. A URL without a query gives null, not an
            // empty set.
            Assert.Equal(2, parameters.Count);
            Assert.Equal("7", parameters["id"]);
            Assert.Equal("a b", parameters["name"]);
            Assert.Null(new Uri("http://x.de/a").GetParameters());
            // The trailing slash adds no empty segment.
            Assert.Equal(new[] { "api", "v1", "items" }, url.GetPaths());
        }

        [Fact]
        public void VersionUtils_ComparesComponentsNumerically()
        {
            // True when the second version is newer than the first. Components compare as numbers,
            // so 10 beats 2; an extra component counts as newer, equal versions are not newer, and
            // a null first version gives false.
            Assert.True(VersionUtils.IsVersionNewerComparedToCurrentVersion("1.2", "1.10"));
            Assert.False(VersionUtils.IsVersionNewerComparedToCurrentVersion("1.10", "1.2"));
            Assert.True(VersionUtils.IsVersionNewerComparedToCurrentVersion("1.2", "1.2.1"));
            Assert.False(VersionUtils.IsVersionNewerComparedToCurrentVersion("1.2.1", "1.2"));
            Assert.False(VersionUtils.IsVersionNewerComparedToCurrentVersion("2.0", "2.0"));
            Assert.False(VersionUtils.IsVersionNewerComparedToCurrentVersion(null, "2.0"));
        }

        [Fact]
        public void Uri_GetParameters_RepeatedKeyKeepsItsLastValue()
        {
            // A repeated key keeps its last value rather than throwing.
            var parameters = new Uri("http://x.de/list?tag=gas&tag=propane&id=7").GetParameters();
            Assert.Equal("propane", parameters["tag"]);
            Assert.Equal("7", parameters["id"]);
        }
    }
}
