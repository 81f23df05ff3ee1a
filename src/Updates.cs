using System;

namespace Stokes
{
	public class Updates
	{

		///<summary>Номер последней версии на сервере обновлений</summary>
		public static string LastVer = ""; 
		///<summary>Номер последней бета-версии на сервере обновлений</summary>
		public static string LastBeta = ""; 
		///<summary>Обновления в последней версии на сервере обновлений</summary>
		public static string LastChanges = ""; 
		///<summary>Обновления в последней бета-версии на сервере обновлений</summary>
		public static string LastBetaChanges = ""; 

		/// <summary>Проверяет обновления на сервере</summary>
		public static int CheckLastVer()
		{
			var ver = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
			var comp = Reg.GetCurrentComp(false);
			var lang = App.Trans.Lang;
			var params_str = "action=last_ver&comp="+comp+"&ver="+ver.ToString()+"&lang="+lang;
			var res = Http.Post("http://updates.example/api/lastVer/", params_str);
			// Results: -1 no response, -2 not three tab-separated fields, -3 first field not "ok",
			// 10 newer release, 0 otherwise.
			if (res == null) return -1; // Сервер не отвечает
			// Expected form is ok, version and change notes separated by tabs; trimming drops a
			// trailing newline before the split.
			var fields = res.Trim().Split('\t');
			if (fields.Length != 3) return -2; // Плохой ответ сервера
			if (fields[0] != "ok") return -3; // Плохой ответ apiHandler

			// Данные получены корректно

			// Записываем в статическую переменную
			LastVer = fields[1];
			// Stored even when the version does not parse.
			LastChanges = fields[2];
			Version lastver;
			// An unparsable version leaves lastver null, which compares as not newer. Missing
			// parts count lower, so "1.2.5" is older than assembly version 1.2.5.0.
			Version.TryParse(LastVer, out lastver);
			if (lastver > ver) return 10; // Есть новее
			return 0; // Нет новее
		}

		/// <summary>Проверяет обновления на сервере</summary>
		public static int CheckLastBeta()
		{
			var ver = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
			var comp = Reg.GetCurrentComp(false);
			var lang = App.Trans.Lang;
			var params_str = "action=last_beta&comp="+comp+"&ver="+ver.ToString()+"&lang="+lang;
			var res = Http.Post("http://updates.example/api/lastBeta/", params_str);
			if (res == null) return -1; // Сервер не отвечает
			var fields = res.Trim().Split('\t');
			if (fields.Length != 3) return -2; // Плохой ответ сервера
			if (fields[0] != "ok") return -3; // Плохой ответ apiHandler

			// Данные получены корректно

			// Записываем в статическую переменную
			LastBeta = fields[1];
			LastBetaChanges = fields[2];
			Version lastbeta;
			// Same rules as CheckLastVer.
			Version.TryParse(LastBeta, out lastbeta);
			if (lastbeta > ver) return 10; // Есть новее
			return 0; // Нет новее
		}

	}
}
