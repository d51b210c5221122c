/*
 * Checks the menu module buttons. A working module must show three status texts before its scene
 * loads. A module whose bundle cannot be opened must leave its error text with the menu still
 * open. DataRoot points at an empty temporary folder for the second case and is restored in
 * finally.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class MenuTests
{
    [Fact]
    public void ModuleButtonLoadsItsSceneAfterTheStatusTextsAndAMissingBundleLeavesTheError()
    {
        TestScene.Start("Menu");
        Host.PressGui("Afleiding");
        Runner.RunFor(0.1f);
        // Drops everything up to the first space of each line, keeping only the kind and the text.
        var shown = TestScene.Lines.Select(l => l.Substring(l.IndexOf(' ') + 1)).ToList();
        Assert.Equal(new[] { "text Status: Downloading...", "text Status: Downloading... Done!", "text Status: Loading scene...", "scene Afleiding" },
            shown.SkipWhile(l => l == "scene Menu").Take(4));
        Assert.Equal("Afleiding", Host.SceneName);

        string root = Host.DataRoot;
        Host.DataRoot = Directory.CreateTempSubdirectory().FullName;
        try
        {
            TestScene.Start("Menu");
            Host.PressGui("Gevaarherkenning");
            Runner.RunFor(0.5f);
            Assert.StartsWith("Couldn't open file", Object.FindObjectOfType<SceneSelect>().Text.text);
            Assert.Equal("Menu", Host.SceneName);
        }
        finally
        {
            Host.DataRoot = root;
        }
    }
}
