using System;
using System.IO;
using UnityEngine;
using Xunit;

public class DevToolsTests
{
    [Fact]
    public void TestPhpSerializer_attached_prints_its_list_in_php_form_and_reads_it_back()
    {
        var host = new GameHost(new[] { "--data", HostTests.NewDataFolder() });
        TextWriter old = Console.Error;
        var log = new StringWriter();
        Engine.Errors.Clear();
        Console.SetError(log);
        try { Assert.Equal("ok", host.Execute("attach TestPhpSerializer")); }
        finally { Console.SetError(old); }
        string text = log.ToString();
        Assert.Contains("a:3:{i:0;C:19:\"TestPhpSerializer_A\":54:{a:5:{i:0;i:1;i:1;d:2;i:2;b:1;i:3;s:1:\"d\";i:4;S:1:\"e\";}}i:1;s:1:\"b\";i:2;s:1:\"c\";}", text);
        Assert.Contains("TestPhpSerializer+A", text);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void A_serializable_object_comes_back_with_its_values()
    {
        var a = new TestPhpSerializer.A { a = 7, b = 1.5f, c = false, d = "三國", e = 'y' };
        var back = new TestPhpSerializer.A();
        back.UnSerialize(a.Serialize());
        Assert.Equal((7, 1.5f, false, "三國", 'y'), (back.a, back.b, back.c, back.d, back.e));
    }
}
