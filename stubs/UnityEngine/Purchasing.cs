// Stands in for the Unity engine's in-app purchasing and the app store behind it, which are not rebuilt.
// The store initialises, lists the products configured, and answers unpaid: nothing is owned, a purchase fails
// and a restore restores nothing. Only a test's own call (StandardPurchasingModule.MarkBoughtForTest) gives a product a receipt.
using System;
using System.Collections.Generic;
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing.Extension
{
	public interface IPurchasingModule { }
}

namespace UnityEngine.Purchasing
{
	public enum ProductType { NonConsumable = 1 }

	public enum PurchaseProcessingResult { Complete }

	public enum InitializationFailureReason { NoProductsAvailable = 1 }

	public enum PurchaseFailureReason { PurchasingUnavailable, Unknown = 7 }

	public interface IStoreListener
	{
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product i, PurchaseFailureReason p);
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(Product product);
	}

	public interface IExtensionProvider
	{
		T GetExtension<T>();
	}

	public interface IAppleExtensions
	{
		void RestoreTransactions(Action<bool> callback);
	}

	public class ProductDefinition
	{
		public string id { get; private set; }
		public string storeSpecificId { get; private set; }

		public ProductDefinition(string id)
		{
			this.id = id;
			storeSpecificId = id;
		}
	}

	public class ProductMetadata
	{
		// The store stand-in has no prices.
		public string localizedPriceString { get { return "---"; } }
	}

	public class Product
	{
		public ProductDefinition definition { get; private set; }
		public ProductMetadata metadata { get; private set; }
		public bool availableToPurchase { get { return true; } }
		public bool hasReceipt { get { return StandardPurchasingModule.bought.Contains(definition.id); } }

		internal Product(ProductDefinition definition)
		{
			this.definition = definition;
			metadata = new ProductMetadata();
		}

		public override string ToString()
		{
			return definition.id;
		}
	}

	public class ProductCollection
	{
		public Product[] all { get; private set; }

		internal ProductCollection(Product[] all)
		{
			this.all = all;
		}

		public Product WithID(string id)
		{
			return Array.Find(all, p => p.definition.id == id);
		}
	}

	public class PurchaseEventArgs
	{
		public Product purchasedProduct { get; private set; }

		internal PurchaseEventArgs(Product product)
		{
			purchasedProduct = product;
		}
	}

	public class StandardPurchasingModule : IPurchasingModule
	{
		private static StandardPurchasingModule instance = new StandardPurchasingModule();
		internal static HashSet<string> bought = new HashSet<string>();

		public static StandardPurchasingModule Instance()
		{
			return instance;
		}

		// Test only: the store holds a paid receipt for this product from now on (it is owned, and buying it succeeds).
		public static void MarkBoughtForTest(string productId)
		{
			bought.Add(productId);
		}

		// Test only: forgets the receipts given by MarkBoughtForTest.
		public static void ClearBoughtForTest()
		{
			bought.Clear();
		}
	}

	public class ConfigurationBuilder
	{
		internal List<ProductDefinition> products = new List<ProductDefinition>();

		public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
		{
			return new ConfigurationBuilder();
		}

		public ConfigurationBuilder AddProduct(string id, ProductType type)
		{
			products.Add(new ProductDefinition(id));
			return this;
		}
	}

	public static class UnityPurchasing
	{
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			if (builder.products.Count == 0)
			{
				listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
				return;
			}
			StoreController controller = new StoreController(listener, builder.products.ConvertAll(d => new Product(d)).ToArray());
			listener.OnInitialized(controller, controller);
		}
	}

	// The store: answers every purchase unpaid unless a test marked the product bought.
	internal class StoreController : IStoreController, IExtensionProvider, IAppleExtensions
	{
		private IStoreListener listener;
		public ProductCollection products { get; private set; }

		public StoreController(IStoreListener listener, Product[] products)
		{
			this.listener = listener;
			this.products = new ProductCollection(products);
		}

		public void InitiatePurchase(Product product)
		{
			if (product.hasReceipt)
			{
				listener.ProcessPurchase(new PurchaseEventArgs(product));
			}
			else
			{
				Debug.Log("Store stand-in: " + product.definition.id + " is not paid for");
				listener.OnPurchaseFailed(product, PurchaseFailureReason.PurchasingUnavailable);
			}
		}

		public T GetExtension<T>()
		{
			return (T)(object)this;
		}

		// What is owned shows through Product.hasReceipt; with nothing paid, nothing is restored.
		public void RestoreTransactions(Action<bool> callback)
		{
			callback(true);
		}
	}
}
