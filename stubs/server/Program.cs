// Stand-in for the app's web backend, on loopback: the gallery's uploads, list, likes and removals, each user's
// image data, and the studio's news and app list (news.json, apps.json in its data folder, with the images they
// name, served at their path in that folder).
// Run: dotnet run --project stubs/server -- --port 5080 --data server-data
using System.Text.Json;
using Microsoft.Extensions.FileProviders;

public class BackendServer
{
	public static void Main(string[] args)
	{
		IConfiguration config = new ConfigurationBuilder().AddCommandLine(args).Build();
		Build(int.Parse(config["port"] ?? "5080"), config["data"] ?? "server-data").Run();
	}

	public class Image
	{
		public int Id { get; set; }
		public string Name { get; set; }
		public string UserId { get; set; }
		public string Platform { get; set; }
		public int Likes { get; set; }
		public string Date { get; set; }
	}

	/// <summary>The app on 127.0.0.1 at the port (0: any free one), keeping its data in dataDir.</summary>
	public static WebApplication Build(int port, string dataDir)
	{
		dataDir = Path.GetFullPath(dataDir);
		Directory.CreateDirectory(Path.Combine(dataDir, "images"));
		string indexFile = Path.Combine(dataDir, "images.json");
		object sync = new object();
		List<Image> images = File.Exists(indexFile) ? JsonSerializer.Deserialize<List<Image>>(File.ReadAllText(indexFile)) : new List<Image>();
		void save() => File.WriteAllText(indexFile, JsonSerializer.Serialize(images));

		WebApplicationBuilder builder = WebApplication.CreateBuilder();
		builder.Logging.ClearProviders();
		builder.WebHost.UseUrls("http://127.0.0.1:" + port);
		WebApplication app = builder.Build();
		app.UseStaticFiles(new StaticFileOptions { FileProvider = new PhysicalFileProvider(dataDir), ServeUnknownFileTypes = true });

		async Task<IResult> upload(HttpRequest request)
		{
			IFormCollection form = await request.ReadFormAsync();
			IFormFile file = form.Files["fileUpload"];
			if (file == null)
				return Results.BadRequest("no fileUpload");
			lock (sync)
			{
				Image image = new Image { Id = images.Count == 0 ? 1 : images.Max(i => i.Id) + 1, Name = form["name"], UserId = form["userid"], Platform = form["platform"], Date = DateTime.UtcNow.ToString("yyyy-MM-dd") };
				using (FileStream stream = File.Create(Path.Combine(dataDir, "images", image.Id + ".jpg")))
					file.CopyTo(stream);
				images.Add(image);
				save();
				return Results.Text(image.Id.ToString());
			}
		}
		app.MapPost("/uploadimg.php", upload);
		app.MapPost("/apppweek/uploadimg.php", upload);

		app.MapGet("/apppweek/getimglist.php", (HttpRequest request) =>
		{
			lock (sync)
				return string.Join(" ", images.OrderByDescending(i => i.Id).Select(i => i.Id + " " + i.Name + " " + request.Host + "/images/" + i.Id + ".jpg " + i.Likes + " " + i.Date));
		});

		IResult change(IFormCollection form, Action<Image> action)
		{
			lock (sync)
			{
				Image image = images.FirstOrDefault(i => i.Id.ToString() == form["id"]);
				if (image == null)
					return Results.NotFound();
				action(image);
				save();
				return Results.Text(image.Likes.ToString());
			}
		}
		app.MapPost("/apppweek/increaseimglikes.php", async (HttpRequest request) => change(await request.ReadFormAsync(), i => i.Likes++));
		app.MapPost("/apppweek/removeimg.php", async (HttpRequest request) => change(await request.ReadFormAsync(), i =>
		{
			images.Remove(i);
			File.Delete(Path.Combine(dataDir, "images", i.Id + ".jpg"));
		}));

		app.MapGet("/apppweek/getuserimagedata.php", (string userid) =>
		{
			lock (sync)
				return string.Join(" ", images.Where(i => i.UserId == userid).Select(i => i.Id + " " + i.Likes));
		});

		IResult json(string name)
		{
			string file = Path.Combine(dataDir, name);
			return File.Exists(file) ? Results.Text(File.ReadAllText(file), "application/json") : Results.NotFound();
		}
		app.MapGet("/apppweek/apps.php", () => json("apps.json"));
		app.MapGet("/app/news.php", () => json("news.json"));
		return app;
	}
}
