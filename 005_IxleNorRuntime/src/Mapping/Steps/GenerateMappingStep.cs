/*
 * Asks the gpt-4o-mini chat model to pick one parameter index per knob. It builds the prompt from
 * the downloaded rules or from an inline fallback, and requests strict JSON-schema output holding
 * a reasoning string and a slots array of exactly Capacity integers. It then writes the request
 * and response to a log file and parses slots into SlotAssignment. API errors, empty replies and
 * unparsable JSON become FailureReason, while cancellation is rethrown.
 */
using System;
using System.ClientModel;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using OpenAI.Chat;
using IxleNor.Core.Parameters;
using IxleNor.Core.Platform;

namespace IxleNor.Runtime.Mapping.Steps;

public class GenerateMappingStep : IProfileMappingStep
{
	/// <summary>
	/// Indented output for the request log files.
	/// </summary>
	private static readonly JsonSerializerOptions PrettyJson = new() { WriteIndented = true };
	private readonly string _apiKey;
	private readonly Uri? _endpoint;

	/// <param name="endpoint">The OpenAI service to ask; null keeps the SDK's own.</param>
	public GenerateMappingStep(string apiKey, Uri? endpoint = null)
	{
		_apiKey = apiKey;
		_endpoint = endpoint;
	}

	public async Task ExecuteAsync(ProfileMappingContext context, CancellationToken ct)
	{
		// A new client is built on every run; a null endpoint leaves the SDK default in place.
		var client = new ChatClient("gpt-4o-mini", new ApiKeyCredential(_apiKey), new OpenAI.OpenAIClientOptions { Endpoint = _endpoint });

		// Produces one line per parameter, for example "  12: Cutoff" or "  3: Mode [discrete 4
		// steps]".
		var paramList = string.Join("\n", context.MappableParameters
			.Select(p => $"  {p.Index}: {p.Name}{ParameterHint(p)}"));

		// Strict schema mode requires every property to be listed as required and
		// additionalProperties to be false. Setting minItems and maxItems to Capacity fixes the
		// array length, but the values are not limited to valid indices; ValidateMappingStep
		// checks those.
		var schemaObj = new
		{
			type = "object",
			properties = new
			{
				reasoning = new { type = "string" },
				slots = new
				{
					type = "array",
					items = new { type = "integer" },
					minItems = context.Capacity,
					maxItems = context.Capacity,
				},
			},
			required = new[] { "reasoning", "slots" },
			additionalProperties = false,
		};

		var messages = BuildMessages(context, paramList);

		var options = new ChatCompletionOptions
		{
			ResponseFormat = ChatResponseFormat.CreateJsonSchemaFormat(
				"slot_assignment",
				BinaryData.FromObjectAsJson(schemaObj),
				jsonSchemaIsStrict: true)
		};

		string responseJson;
		try
		{
			ClientResult<ChatCompletion> completion =
				await client.CompleteChatAsync(messages, options, ct);

			if (completion.Value.Content.Count == 0)
			{
				context.FailureReason = "OpenAI returned an empty response.";
				return;
			}

			// Only the text of the first content part is taken as the JSON reply.
			responseJson = completion.Value.Content[0].Text;
		}
		catch (Exception ex) when (ex is not OperationCanceledException)
		{
			// The filter excludes OperationCanceledException, so cancelling propagates to the
			// pipeline caller instead of becoming a failure reason.
			context.FailureReason = $"OpenAI API call failed: {ex.Message}";
			return;
		}

		// The exchange is logged before parsing. Logging swallows its own errors, so it never sets
		// FailureReason or stops the step.
		await WriteAiLogAsync(context, messages, schemaObj, responseJson);

		try
		{
			// A missing slots property or a non-integer element throws and is caught below; the
			// array length is not checked here.
			using var doc = JsonDocument.Parse(responseJson);
			context.SlotAssignment = doc.RootElement
				.GetProperty("slots")
				.EnumerateArray()
				.Select(e => e.GetInt32())
				.ToArray();
		}
		catch (Exception ex)
		{
			context.FailureReason = $"Failed to parse OpenAI response: {ex.Message}";
		}
	}

	/// <summary>
	/// Produces one of two forms. When GlobalMappingRules is present, the result is a system
	/// message with the global rules plus a user message; when it is null, the result is a single
	/// inline user prompt. Naming conventions and plugin notes are used only in the first form.
	/// </summary>
	private static List<ChatMessage> BuildMessages(ProfileMappingContext context, string paramList)
	{
		var messages = new List<ChatMessage>();

		if (context.GlobalMappingRules is not null)
		{
			// System: global rules (shared across all controllers)
			var systemMsg = new StringBuilder(context.GlobalMappingRules);
			systemMsg.AppendLine();
			systemMsg.AppendLine("---");
			// The grid details come after the rules text and are labelled as overriding it.
			systemMsg.AppendLine("CONTROLLER CONTEXT (overrides any controller-specific information above):");
			if (context.ControllerName is not null)
				systemMsg.AppendLine($"Controller: {context.ControllerName}");
			// With Rows 2, Cols 4 and Capacity 8 this reads "Grid: 2×4 (8 knobs, numbered 0..7,
			// left-to-right, top-to-bottom)".
			systemMsg.AppendLine($"Grid: {context.Rows}×{context.Cols} ({context.Capacity} knobs, numbered 0..{context.Capacity - 1} left-to-right, top-to-bottom)");
			messages.Add(new SystemChatMessage(systemMsg.ToString()));

			// User: per-plugin context
			var userMsg = new StringBuilder();

			if (context.NamingConventions is not null)
			{
				userMsg.AppendLine("Parameter naming conventions:");
				userMsg.AppendLine(context.NamingConventions);
				userMsg.AppendLine();
			}

			userMsg.AppendLine($"Plugin: {context.Plugin.VendorPrefixedName} ({context.Plugin.Category})");
			userMsg.AppendLine();
			userMsg.AppendLine("Available parameters (index: name  [type if not continuous]):");
			userMsg.AppendLine(paramList);

			if (context.PluginRules is not null)
			{
				userMsg.AppendLine();
				userMsg.AppendLine("Plugin-specific notes:");
				userMsg.AppendLine(context.PluginRules);
			}

			userMsg.AppendLine();
			userMsg.AppendLine($"Select exactly {context.Capacity} parameter indices for real-time performance control.");
			userMsg.AppendLine($"Strongly prefer continuous parameters. Avoid toggles entirely unless no better option exists.");
			// Repeats are allowed because the slot count is fixed, and ValidateMappingStep accepts
			// duplicate indices.
			userMsg.AppendLine($"If useful parameters < {context.Capacity}, repeat the most important ones.");

			messages.Add(new UserChatMessage(userMsg.ToString()));
		}
		else
		{
			// Fallback: inline prompt if files were unavailable
			var prompt = $"""
				You are assigning audio plugin parameters to hardware controller knobs.

				Plugin: {context.Plugin.VendorPrefixedName} ({context.Plugin.Category})
				Grid: {context.Rows}×{context.Cols} ({context.Capacity} knobs, numbered 0..{context.Capacity - 1} left-to-right, top-to-bottom)

				Available parameters (index: name  [type if not continuous]):
				{paramList}

				Parameter type guide:
				- [toggle]           : 2-position switch — avoid, nearly useless on a knob
				- [discrete N steps] : stepped selector — use sparingly, low resolution
				- no annotation      : continuous — ideal for knobs

				Select exactly {context.Capacity} parameter indices for real-time performance control.
				Strongly prefer continuous parameters. Avoid toggles entirely unless no better option exists.
				If useful parameters < {context.Capacity}, repeat the most important ones.
				""";

			messages.Add(new UserChatMessage(prompt));
		}

		return messages;
	}

	/// <summary>
	/// Steps of 2 is reported as a toggle whether or not Discrete is set. Other discrete parameters
	/// with a positive step count get their step count; for example, Steps 5 gives " [discrete 5
	/// steps]". Everything else is treated as continuous and gets no hint.
	/// </summary>
	private static string ParameterHint(Parameter p)
	{
		if (p.Steps == 2)
			return " [toggle]";
		if (p is { Discrete: true, Steps: > 0 })
			return $" [discrete {p.Steps} steps]";

		return "";
	}

	/// <summary>
	/// Writes one JSON file per request under ai-requests in the working directory, named
	/// timestamp_plugin_RowsxCols.json, with invalid file-name characters replaced by underscores.
	/// Each message keeps only the text of its first content part.
	/// </summary>
	private static async Task WriteAiLogAsync(
		ProfileMappingContext context,
		List<ChatMessage> messages,
		object schema,
		string responseJson)
	{
		try
		{
			var logDir = Path.Combine(AppEnvironment.GetWorkingDirectory(), "ai-requests");
			Directory.CreateDirectory(logDir);

			var safeName = string.Concat((context.Plugin.VendorPrefixedName ?? "unknown")
				.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c));
			var timestamp = DateTime.UtcNow.ToString("yyyyMMdd_HHmmss_fff");
			var filename = $"{timestamp}_{safeName}_{context.Rows}x{context.Cols}.json";

			var messagesArray = new JsonArray();
			foreach (var msg in messages)
			{
				messagesArray.Add(new JsonObject
				{
					["role"] = msg switch { SystemChatMessage => "system", UserChatMessage => "user", _ => "unknown" },
					["content"] = msg.Content.FirstOrDefault()?.Text,
				});
			}

			var log = new JsonObject
			{
				["plugin"] = context.Plugin.VendorPrefixedName,
				["grid"] = $"{context.Rows}×{context.Cols}",
				["model"] = "gpt-4o-mini",
				["request"] = new JsonObject
				{
					["messages"] = messagesArray,
					["schema"] = JsonNode.Parse(JsonSerializer.Serialize(schema)),
				},
				["response"] = JsonNode.Parse(responseJson),
			};

			// If the response is not valid JSON, JsonNode.Parse above throws and the catch drops
			// the whole log file, as it does for any I/O error.
			await File.WriteAllTextAsync(Path.Combine(logDir, filename), log.ToJsonString(PrettyJson));
		}
		catch { }
	}
}
