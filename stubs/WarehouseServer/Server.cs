// Stand-in for the asset warehouse's web server (the real one cannot be reached here), on 127.0.0.1 only.
// The window names the host www.warehouse-host.example: point the HTTP client's proxy at this server (http_proxy=URL).
// Folder: each sub-folder is a package whose files mirror the project's Assets/ folder; NAME.jpg beside it is its preview.
using System;
using System.Collections.Generic;
using System.Formats.Tar;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace WarehouseServer
{
	public class Server : IDisposable
	{
		public readonly string Folder;
		// Addresses that may log in: empty unless the caller adds some (registration never adds one).
		public readonly HashSet<string> Registered = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		public string Url { get; private set; }
		WebApplication app;

		Server(string folder) { Folder = Path.GetFullPath(folder); }

		public static Server Start(string folder, int port)
		{
			Server s = new Server(folder);
			WebApplicationBuilder builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { Args = new string[0], ContentRootPath = AppContext.BaseDirectory });
			builder.Logging.ClearProviders();
			builder.WebHost.ConfigureKestrel(o => o.Listen(IPAddress.Loopback, port));
			s.app = builder.Build();
			s.app.MapGet("/AssetWarehouse/Login.aspx", (HttpContext c) => s.Login(c.Request.Query["Email"]));
			s.app.MapGet("/AssetWarehouse/Register.aspx", (HttpContext c) => Results.Text("Error: invoice " + c.Request.Query["InvoiceID"] + " is not paid."));
			s.app.MapGet("/AssetWarehouse/Preview/Default.aspx", () => Results.Text(s.Catalogue(), "text/xml", Encoding.UTF8));
			s.app.MapGet("/AssetWarehouse/Default.aspx", (HttpContext c) => s.File(c.Request.Query["File"]));
			s.app.Start();
			string address = s.app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
			s.Url = address.TrimEnd('/') + "/";
			return s;
		}

		IResult Login(string email)
		{
			lock (Registered)
				return Results.Text(email != null && Registered.Contains(email.Trim()) ? "Logged in" : "Error: this email is not registered.");
		}

		IEnumerable<string> Packages()
		{
			return Directory.GetDirectories(Folder).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal);
		}

		string Catalogue()
		{
			StringBuilder sb = new StringBuilder("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<Packages>\n");
			foreach (string p in Packages())
				sb.Append("\t<Package><File>").Append(System.Security.SecurityElement.Escape(p + ".unitypackage")).Append("</File></Package>\n");
			return sb.Append("</Packages>\n").ToString();
		}

		IResult File(string name)
		{
			if (string.IsNullOrEmpty(name) || Path.GetFileName(name) != name) return Results.NotFound();
			if (name.EndsWith(".unitypackage") && Directory.Exists(Path.Combine(Folder, Path.GetFileNameWithoutExtension(name))))
				return Results.Bytes(Package(Path.Combine(Folder, Path.GetFileNameWithoutExtension(name))), "application/octet-stream");
			string path = Path.Combine(Folder, name);
			if (!System.IO.File.Exists(path)) return Results.NotFound();
			return Results.Bytes(System.IO.File.ReadAllBytes(path), name.EndsWith(".jpg") ? "image/jpeg" : "application/octet-stream");
		}

		// A .unitypackage: a gzipped tar with one folder per asset (named by a GUID) holding "pathname" and "asset".
		public static byte[] Package(string folder)
		{
			MemoryStream ms = new MemoryStream();
			using (GZipStream gz = new GZipStream(ms, CompressionLevel.Optimal, true))
			using (TarWriter tar = new TarWriter(gz, TarEntryFormat.Ustar, false))
			{
				foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
				{
					string pathname = "Assets/" + Path.GetRelativePath(folder, file).Replace('\\', '/');
					// The folder name is the MD5 of the path, so a given path always gets the same
					// folder. Real .unitypackage folders are named by the asset's own GUID and
					// also hold an asset.meta, which this writer leaves out.
					string guid = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(pathname))).ToLowerInvariant();
					Add(tar, guid + "/pathname", Encoding.UTF8.GetBytes(pathname));
					Add(tar, guid + "/asset", System.IO.File.ReadAllBytes(file));
				}
			}
			return ms.ToArray();
		}

		static void Add(TarWriter tar, string name, byte[] data)
		{
			UstarTarEntry e = new UstarTarEntry(TarEntryType.RegularFile, name);
			e.DataStream = new MemoryStream(data);
			tar.WriteEntry(e);
		}

		public void Dispose()
		{
			app.StopAsync().Wait();
			((IDisposable)app).Dispose();
		}

		// WarehouseServer FOLDER [PORT]: serves until stopped (Ctrl+C).
		public static void Main(string[] args)
		{
			using (Server s = Start(args.Length > 0 ? args[0] : ".", args.Length > 1 ? int.Parse(args[1]) : 0))
			{
				Console.WriteLine("Warehouse stand-in serving " + s.Folder + " at " + s.Url + " (set http_proxy=" + s.Url + ")");
				s.app.WaitForShutdown();
			}
		}
	}
}
