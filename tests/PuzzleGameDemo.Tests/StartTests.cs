using System;
using System.Globalization;
using System.IO;
using Sce.PlayStation.Core.Graphics;
using Xunit;

namespace PuzzleGameDemo.Tests
{
	public class StartTests
	{
		[Fact]
		public void StartShowsTheTitleButtons()
		{
			Play.Start();
			Assert.True(Play.Shows("START"));
			Assert.True(Play.Shows("GO STORE"));
			Assert.True(Play.Shows("MORE GAME"));
		}
	}
}
